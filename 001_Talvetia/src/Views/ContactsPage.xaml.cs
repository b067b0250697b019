/*
 * Reports a screen view to Google Analytics each time the page appears, naming the view after the
 * page's runtime type.
 */
using AiForms.Effects;
using TalveTia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.GoogleAnalytics;

namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactsPage : BaseContentPage
    {
        public ContactsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The empty catch swallows any exception from the analytics call, so a tracking
            // failure does not interrupt the page appearing.
            try
            {
                GoogleAnalytics.Current.Tracker.SendView(GetType().Name);
            }
            catch { }
        }
    }
}
