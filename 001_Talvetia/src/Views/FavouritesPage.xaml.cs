/*
 * Scrolls the page's list back to the top whenever its item source is replaced, and reports a view
 * named after the runtime page type to Google Analytics each time the page appears.
 */
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using TalveTia.Controls;
using Plugin.GoogleAnalytics;

namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavouritesPage : BaseContentPage
    {
        public FavouritesPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the list.
            list.PropertyChanged += List_PropertyChanged;
        }

        void List_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof (list.ItemsSource))
                list.ScrollToTop();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Any tracking exception is swallowed so the page still appears.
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
