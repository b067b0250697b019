/*
 * Common base for the page view models. It holds the shared services, keeps Title in line with the
 * city of the current location, and, when given an ad manager, fetches a banner ad as each page is
 * navigated to. It also offers commands for opening links, ads and pages. The navigating flag is
 * set when a guarded navigation starts and cleared by the next OnNavigatingTo or OnNavigatedTo,
 * and together with IsBusy it stops repeated taps from starting overlapping navigations.
 * OnNavigatedTo calls OnFirstNavigation once per instance and OnNavigation on every arrival, for
 * subclasses to override.
 */
using Prism.Navigation;
using Prism.Mvvm;
using System.Threading.Tasks;
using TalveTia.Utils;
using System.Linq;
using TalveTia.Interfaces;
using Prism.Commands;


namespace TalveTia.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        protected const string C_OFFERS = "Offerte";
        protected const string C_FAVOURITES = "Preferiti";
        protected const string C_ALL = "Tutti i Prodotti";

        protected IGeolocationManager GeolocationManager { get; private set; }
        protected INavigationService NavigationService { get; private set; }
        protected IAdManager AdManager { get; private set; }

        public DelegateCommand<Ad> OpenAdCommand { get; private set; }
        public DelegateCommand OpenProducersMapPage { get; private set; }
        public DelegateCommand NavigateToLocate { get; private set; }
        public DelegateCommand BlankCommand { get; private set; }
        public DelegateCommand<string> OpenUriCommand { get; private set; }
        public DelegateCommand<string> NavigateCommand { get; private set; }

        private Ad _ad;
        public Ad Ad { get => _ad; set => SetProperty(ref _ad, value); }

        private string _title;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private bool _isOverlayVisible;
        public bool IsOverlayVisible { get => _isOverlayVisible; set => SetProperty(ref _isOverlayVisible, value); }

        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        private bool _isMenuOpen;
        public bool IsMenuOpen { get => _isMenuOpen; set => SetProperty(ref _isMenuOpen, value); }

        protected bool navigating = false;
        private bool _firstNavigation = true;

        /**
         * This is the master ViewModel for all the pages.
         * It extends the INavigationAware interface so that all of the subclass ViewModels work the same way
         * when it comes to receiving the navigation parameters.
         * Finally, it extends the IDestructible interface allowing every View and, thus, every ViewModel to free resources
         * in any way they feel necessary.
         */
        public ViewModelBase(IGeolocationManager geolocationManager, INavigationService navigationService, IAdManager adManager = null)
        {
            GeolocationManager = geolocationManager;
            NavigationService = navigationService;
            // Optional: when it is null, OnNavigatingTo fetches no banner ad.
            AdManager = adManager;
            // The handler is subscribed here and removed in Destroy, and the direct call sets the
            // title for the location already known.
            GeolocationManager.CurrentLocationChanged += SetTitle;
            SetTitle(GeolocationManager.CurrentLocation);
            NavigateToLocate = new DelegateCommand(NavigateToLocateAction);
            NavigateCommand = new DelegateCommand<string>(NavigateCommandAction);
            BlankCommand = new DelegateCommand(() => { });
            // The task from TryOpenAsync is not awaited, so the command returns at once.
            OpenUriCommand = new DelegateCommand<string>((string s) => Xamarin.Essentials.Launcher.TryOpenAsync(s));
            OpenAdCommand = new DelegateCommand<Ad>((Ad ad) =>
            {
                // IsBusy is set and cleared within the same synchronous handler, around recording
                // the click and opening the ad link.
                IsBusy = true;
                Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendEvent("Ad", "Click", ad.Title ?? "", ad.Id);
                Xamarin.Forms.Device.OpenUri(ad.Link);
                IsBusy = false;
            });
        }

        /// <summary>
        /// A target of the form "Page|value" navigates to Page with the value under xamlParam. For
        /// example, "A|b|c" goes to A with "b" and ignores later segments. A target without a pipe
        /// navigates with no parameters.
        /// </summary>
        private async void NavigateCommandAction(string target)
        {
            NavigationParameters parameters = null;
            if (target.Contains("|"))
            {
                string[] split = target.Split('|');
                parameters = new NavigationParameters();
                parameters.Add("xamlParam", split[1]);
                target = split[0];
            }
            await NonRepeatableNavigateAsync(target, parameters);
        }

        protected virtual async void NavigateToLocateAction()
        {
            if (IsBusy || navigating) return;
            navigating = true;
            await NavigationService.NavigateAsync("LocateUserPage");
        }

        // Action to be run when the current location of the Device is changed.
        private void SetTitle(Location location)
        {
            // A null location or an unknown city falls back to a fixed prompt text.
            Title = location?.City ?? "Localizzati";
        }

        /* Event Handlers */

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            navigating = false;
            // _firstNavigation starts true and is cleared before the call, so OnFirstNavigation
            // runs only once per view model.
            if (_firstNavigation)
            {
                _firstNavigation = false;
                OnFirstNavigation(parameters);
            }
            OnNavigation(parameters);
        }

        public virtual void OnFirstNavigation(INavigationParameters parameters)
        {

        }
        public virtual void OnNavigation(INavigationParameters parameters)
        {

        }

        public virtual async void OnNavigatingTo(INavigationParameters parameters)
        {
            // Clears navigating before the ad request, so guarded commands respond again on the
            // arriving page. The region and province passed for the ad may be null.
            navigating = false;
            if (AdManager != null)
                Ad = await AdManager.GetBannerAd(GeolocationManager.CurrentLocation?.Region, GeolocationManager.CurrentLocation?.Province);
        }

        public virtual void Destroy()
        {
            GeolocationManager.CurrentLocationChanged -= SetTitle;
        }

        protected async Task NonRepeatableNavigateAsync(string destination, INavigationParameters parameters = null)
        {
            // Ignored while busy or while another guarded navigation is pending.
            if (IsBusy || navigating) return;
            navigating = true;
            if (parameters == null)
                await NavigationService.NavigateAsync(destination);
            else
                await NavigationService.NavigateAsync(destination, parameters);
        }
    }
}
