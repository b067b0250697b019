/*
 * Scrolls the page's list to the top whenever its items source changes, and logs a page view to
 * Google Analytics each time the page appears.
 */
using System.ComponentModel;
using TalveTia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.GoogleAnalytics;

namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailPage : BaseContentPage
    {
        public DetailPage()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because that call creates the list field from
            // the XAML.
            list.PropertyChanged += List_PropertyChanged;
        }

        private void List_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(list.ItemsSource))
            {
                list.ScrollToTop();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Any exception from analytics tracking is swallowed here, so it does not escape
            // OnAppearing.
            try
            {
                GoogleAnalytics.Current.Tracker.SendView(this.GetType().Name);
            }
            catch
            {
                //Google Analytics Error
            }
        }
    }
}
