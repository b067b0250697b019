/*
 * Shows producers as map pins; tapping a pin's info window passes that producer's Id to the view
 * model's detail command.
 */
using TalveTia.Models;
using TalveTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProducersMapPage : Controls.BaseContentPage
    {
        public ProducersMapPage()
        {
            InitializeComponent();

            // Opens the map animated on a fixed point, showing a 500,000-metre (500 km) radius.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Position(41.8, 12.6), new Distance(500000)),
                true);
            map.InfoWindowClicked += Map_InfoWindowClicked;
            // If the binding context or command is missing, nothing runs; a pin not bound to a
            // Producer sends a null Id.
            map.InfoWindowClickedAction = pin => (BindingContext as ProducersMapPageViewModel)
                                            ?.OpenProducerDetailCommand?.Execute((pin.BindingContext as Producer)?.Id);
        }

        private void Map_InfoWindowClicked(object sender, InfoWindowClickedEventArgs e)
        {
            if (BindingContext is ProducersMapPageViewModel vm)
                vm.OpenProducerDetailCommand?.Execute((e.Pin.BindingContext as Producer)?.Id);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The empty catch discards any analytics error, so it cannot stop the page from
            // appearing.
            try { Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendView(this.GetType().Name); } catch { }
        }
    }
}
