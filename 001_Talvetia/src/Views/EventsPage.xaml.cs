/*
 * Event page that, whenever it appears, reports a page view to Google Analytics named after its
 * runtime class.
 */
using TalveTia.Controls;
using Plugin.GoogleAnalytics;
using Xamarin.Forms;

namespace TalveTia.Views
{
    public partial class EventsPage : BaseContentPage
    {
        public EventsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Any exception from tracking is swallowed, so the page still finishes appearing.
            try
            {
                // track Page view
                GoogleAnalytics.Current.Tracker.SendView(GetType().Name);
            }
            catch
            {
            }
        }
    }
}
