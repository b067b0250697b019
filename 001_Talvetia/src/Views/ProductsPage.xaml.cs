/*
 * Scrolls the product list back to the top each time its items source is replaced, and reports a
 * page view to Google Analytics whenever the page appears.
 */
using TalveTia.Controls;
using System.ComponentModel;
using Plugin.GoogleAnalytics;

namespace TalveTia.Views
{
    public partial class ProductsPage : BaseContentPage
    {
        public ProductsPage()
        {
            InitializeComponent();
            list.PropertyChanged += List_PropertyChanged;
        }

        void List_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other list property changes are ignored, so scrolling resets only when new items
            // arrive.
            if (e.PropertyName == nameof(list.ItemsSource))
                list.ScrollToTop();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Any tracking exception is swallowed so analytics problems cannot stop the page from
            // appearing.
            try
            {
                GoogleAnalytics.Current.Tracker.SendView(GetType().Name);
            }
            catch
            {
            }
        }
    }
}
