/*
 * Starts the Prism-based Xamarin.Forms app: RegisterTypes puts services and navigable pages in the
 * container, OnInitialized picks the first screen, and OnSleep saves the user's location. The
 * geolocation manager is a singleton, so OnInitialized and OnSleep use the same instance.
 */
using System;
using Prism;
using Prism.Ioc;
using Xamarin.Essentials;

using TalveTia.Interfaces;
using TalveTia.ViewModels;
using TalveTia.Views;
using TalveTia.Utils;
using Xamarin.Forms;

namespace TalveTia
{
    public partial class App
    {
        public const string GA_TRACKING_ID = "UA-000000000-0";
        public const string GA_APPNAME = "TalveTia";
        public const string GA_VERSION = "1.1.0";
        public const string GA_APPID = "it.evvitix.talvetia";

        /// <summary>
        /// Preference keys. SKIP_TUTORIAL_KEY is read below with a default of false, so a first
        /// launch with no stored value shows the tutorial.
        /// </summary>
        public const string SKIP_TUTORIAL_KEY = "SkipTutorial";
        public const string AUTO_LOCATE_KEY = "AutoLocate";

        public float SafeAreaBottomInset { get; set; }

        public App() : this(null) { }
        public App(IPlatformInitializer initializer) : base(initializer) { }
        public MainPage Main { get; set; }
        
        /// <summary>
        /// async void is needed to override this method, so exceptions from navigation do not reach
        /// any caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // Overwrites any stored AutoLocate value with true on every launch, before the start
            // page is chosen.
            Preferences.Set(App.AUTO_LOCATE_KEY, true);

            var geoLocationManager = Container.Resolve<IGeolocationManager>();

            // Tutorial wins even when a location is known; with the tutorial skipped, a null
            // location leads to LocateUserPage instead of the products screen.
            if (!Preferences.Get(SKIP_TUTORIAL_KEY, false))
            {
                await NavigationService.NavigateAsync("TutorialsPage");
            } else if (geoLocationManager.CurrentLocation == null)
            {
               await NavigationService.NavigateAsync("LocateUserPage");
            } else
            {
                // Builds a stack with MainPage hosting a NavigationPage whose root is
                // ProductsPage.
                await NavigationService.NavigateAsync($"MainPage/NavigationPage/ProductsPage");
            }

           
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IGeolocationManager, GeolocationManager>();
            containerRegistry.RegisterSingleton<IDataManager, FileManager>();
            containerRegistry.RegisterInstance<IAdManager>(AdManager.Instance);
            // Looks up the platform implementation at registration time, so it must already be
            // registered with DependencyService.
            containerRegistry.RegisterInstance(DependencyService.Get<IOpenSettings>());
            // Each segment passed to NavigateAsync must be registered here; by default the key is
            // the class name.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<ProductsPage>();
            containerRegistry.RegisterForNavigation<DetailPage>();
            containerRegistry.RegisterForNavigation<ProducerDetailPage>();
            containerRegistry.RegisterForNavigation<ProducersMapPage>();
            containerRegistry.RegisterForNavigation<LocateUserPage>();
            containerRegistry.RegisterForNavigation<SearchPage>();
            containerRegistry.RegisterForNavigation<FavouritesPage>();
            containerRegistry.RegisterForNavigation<EventsPage>();
            containerRegistry.RegisterForNavigation<ProjectPage>();
            containerRegistry.RegisterForNavigation<ContactsPage>();
            containerRegistry.RegisterForNavigation<WebViewPage>();
            containerRegistry.RegisterForNavigation<TutorialsPage>();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            // Saving when the app sleeps keeps the location if the process is ended while it is in
            // the background.
            Container.Resolve<IGeolocationManager>().SaveLocation();
        }
    }
}
