/*
 * Shows a Google map that starts on a fixed wide region and recenters on the view model's
 * ClickedPoint each time that property changes to a non-null value. The page subscribes to its
 * binding context's PropertyChanged event and reports a screen view to Google Analytics whenever
 * it appears.
 */
using System.ComponentModel;
using TalveTia.ViewModels;
using Plugin.GoogleAnalytics;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocateUserPage : Controls.BaseContentPage
    {
        LocateUserPageViewModel _viewModel;

        public LocateUserPage()
        {
            InitializeComponent();
            map.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Position(41.8, 12.6),
                Distance.FromMeters(500000)), true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Unsubscribing from the previous view model first keeps a replaced view model from
            // still moving this map.
            if (_viewModel != null)
                _viewModel.PropertyChanged -= OnVMPropertyChanged;
            _viewModel = BindingContext as LocateUserPageViewModel;
            if (_viewModel == null)
                return;

            _viewModel.PropertyChanged += OnVMPropertyChanged;
        }

        void OnVMPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null ClickedPoint leaves the map where it is.
            if (e.PropertyName == nameof(_viewModel.ClickedPoint) && _viewModel.ClickedPoint != null)
            {
                map.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Position(_viewModel.ClickedPoint.Latitude, _viewModel.ClickedPoint.Longitude),
                Distance.FromMeters(25000)), true);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Any analytics failure is swallowed, so it cannot stop the page from appearing.
            try
            {
                Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendView(this.GetType().Name);
            }
            catch { }
        }
    }
}
