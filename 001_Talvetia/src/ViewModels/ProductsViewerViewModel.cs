/*
 * Base view model for pages that list product cards. It loads products and their producers through
 * the data manager and pairs each product with its producer in a TemplateAdapter. It then
 * publishes the list as Adapters, whose setter also signals ShownProducts so that subclasses
 * filtering that list refresh. The producer commands look up a producer by id and open its e-shop
 * page, the dialer or the map, while favourites are toggled and saved. OnNavigatingTo subscribes
 * to the data manager's ProductsListChanged event, which rebuilds the list from cached data, and
 * Destroy removes that handler.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.GoogleAnalytics;

using TalveTia.Interfaces;
using TalveTia.Utils;
using TalveTia.Models;
using TalveTia.DataTemplates;
using System.Linq;




namespace TalveTia.ViewModels
{
    /**
     * Master ViewModel for those pages and views which need to show the list of all product cards.
     */
    public class ProductsViewerViewModel : ViewModelBase
    {
        /* Services and Managers */
        protected IPageDialogService DialogService { get; private set; }
        protected IDataManager DataManager { get; private set; }

        /* Commands */
        public DelegateCommand<string> OpenEshopCommand { get; private set; }
        public DelegateCommand<string> CallCommand { get; private set; }
        public DelegateCommand<string> OpenMapCommand { get; private set; }
        public DelegateCommand<Product> OpenDetailCommand { get; private set; }
        public DelegateCommand<Product> ToggleFavoriteCommand { get; private set; }

        /* Observable Properties */
        private List<TemplateAdapter> _adapters;
        /// <summary>
        /// The setter raises ShownProducts only when the list reference changes, since SetProperty
        /// returns false for the same instance.
        /// </summary>
        protected List<TemplateAdapter> Adapters
        {
            get { return _adapters; }
            set
            {
                if (SetProperty(ref _adapters, value))
                {
                    RaisePropertyChanged(nameof(ShownProducts));
                }
            }
        }
        /// <summary>
        /// Virtual so that subclasses can return a filtered or sorted view of Adapters; here it is
        /// the unfiltered list.
        /// </summary>
        public virtual List<TemplateAdapter> ShownProducts { get { return Adapters; } }

        /* Constructor */
        public ProductsViewerViewModel(IGeolocationManager geolocationManager, IDataManager dataManager, IAdManager adManager, INavigationService navigationService, IPageDialogService dialogService) :
            base(geolocationManager, navigationService, adManager)
        {
            /* Services */
            DialogService = dialogService;
            DataManager = dataManager;

            /* Commands */
            OpenEshopCommand = new DelegateCommand<string>(async (string id) =>
            {
                // Any failure, such as a missing producer or an e-shop address that is not a valid
                // URI, is swallowed, and finally clears IsBusy in every case.
                try
                {
                    IsBusy = true;
                    var producer = await DataManager.GetProducer(id, true);
                    GoogleAnalytics.Current.Tracker.SendEvent("Producer", "Eshop", producer.Name ?? "", producer.IdLong);
                    // While this lookup runs, IsBusy is true, which also makes the base
                    // NonRepeatableNavigateAsync ignore navigation requests.
                    await Task.Run(() => Device.OpenUri(new Uri(producer.EShopPage)));
                }
                catch { }
                finally
                {
                    IsBusy = false;
                }
            });

            CallCommand = new DelegateCommand<string>(async (string id) =>
            {
                try
                {
                    var producer = await DataManager.GetProducer(id, true);
                    GoogleAnalytics.Current.Tracker.SendEvent("Producer", "Call", producer.Name ?? "", producer.IdLong);
                    // The stored phone number is appended as is to a tel: URI for the platform
                    // dialer.
                    Device.OpenUri(new Uri("tel:" + producer.Phone));
                }
                catch { }
            });
            
            OpenMapCommand = new DelegateCommand<string>(async (string id) =>
            {
                try
                {
                    var producer = await DataManager.GetProducer(id, true);
                    GoogleAnalytics.Current.Tracker.SendEvent("Producer", "Navigate", producer.Name ?? "", producer.IdLong);
                    // The map target comes from the producer's stored position, and the producer
                    // name labels the location.
                    var location = new Xamarin.Essentials.Location(producer.Position.Latitude, producer.Position.Longitude);
                    var options = new MapLaunchOptions { Name = producer.Name };
                    await Map.OpenAsync(location, options);
                }
                catch { }
            });

            OpenDetailCommand = new DelegateCommand<Product>(
                async (Product prod) =>
                {
                    // The navigating flag stops a second tap from pushing the detail page twice;
                    // the base class clears it on the next navigation callback.
                    if (navigating) return;
                    navigating = true;
                    var parameters = new NavigationParameters();
                    // The whole Product object is passed under the xamlParam key.
                    parameters.Add("xamlParam", prod);
                    await NavigationService.NavigateAsync("DetailPage", parameters);
                });

            ToggleFavoriteCommand = new DelegateCommand<Product>(
                (Product prod) =>
                {
                    prod.IsPreferred = !prod.IsPreferred;
                    // Favourites are saved before the analytics call, and only the analytics call
                    // is wrapped in try, so a tracking failure cannot skip the save.
                    DataManager.SaveFavourites();
                    try
                    {
                        GoogleAnalytics.Current.Tracker.SendEvent("Product", prod.IsPreferred ? "AddFavorite" : "RemoveFavorite", prod.Name ?? "", prod.IdLong);
                    }
                    catch { }
                });
        }

        /// <summary>
        /// Each null product result shows an alert and retries after the user dismisses it, with no
        /// retry limit. Each producer is fetched the same way, and an exception while fetching
        /// drops only that product. With cached false, the producer gains the product's categories,
        /// the product gets its distance from the current location and its name feeds the tag
        /// collection. With cached true these steps are skipped.
        /// </summary>
        protected async Task LoadProducts(bool cached = false)
        {
            List<Product> products = null;
            while(products == null)
            {
                products = await DataManager.GetProducts(cached);
                if(products == null)
                    await DialogService.DisplayAlertAsync("ERRORE", "Si è verificato un errore nello scaricamento dei dati.", "Riprova");
            }
            List<TemplateAdapter> adapters = new List<TemplateAdapter>();
            foreach (Product product in products)
            {
                Producer producer = null;
                try
                {
                    while(producer == null)
                    {
                        producer = await DataManager.GetProducer(product.ProducerId, true);
                        if(producer == null)
                            await DialogService.DisplayAlertAsync("ERRORE", "Si è verificato un errore nello scaricamento dei dati.", "Riprova");
                    }
                }
                catch { continue; }
                adapters.Add(new TemplateAdapter { Product = product, Producer = producer, ViewModel = this });
                if (!cached)
                {
                    if (product.Category != null)
                        producer.Categories.AddRange(product.Category);
                    // Removes duplicates after the merge: producer ["A"] plus product ["A","B"]
                    // gives ["A","A","B"], then ["A","B"].
                    producer.Categories = producer.Categories.Distinct().ToList();
                    product.Distance = GeolocationManager.GetDistance(producer.Position.Latitude, producer.Position.Longitude);
                    MetaDataManager.CollectTagsFromText(product.Name);
                }
            }
            // Assigned once after the loop, so bindings see the complete list in a single change.
            Adapters = adapters;
        }

        /// <summary>
        /// async void because it is an event handler. It always reads cached data but still does
        /// the category merge, distance and tag steps that LoadProducts skips when cached is true.
        /// </summary>
        private async void OnProductsListChanged()
        {
            List<Product> products = null;
            while(products == null)
            {
                products = await DataManager.GetProducts(true);
                if(products == null)
                    await DialogService.DisplayAlertAsync("ERRORE", "Si è verificato un errore nello scaricamento dei dati.", "Riprova");
            }
            List<TemplateAdapter> adapters = new List<TemplateAdapter>();
            foreach (Product product in products)
            {
                Producer producer = null;
                try
                {
                    while(producer == null)
                    {
                        producer = await DataManager.GetProducer(product.ProducerId, true);
                        if(producer == null)
                            await DialogService.DisplayAlertAsync("ERRORE", "Si è verificato un errore nello scaricamento dei dati.", "Riprova");
                    }
                }
                catch { continue; }
                adapters.Add(new TemplateAdapter { Product = product, Producer = producer, ViewModel = this });
                if (product.Category != null)
                    producer.Categories.AddRange(product.Category);
                producer.Categories = producer.Categories.Distinct().ToList();
                product.Distance = GeolocationManager.GetDistance(producer.Position.Latitude, producer.Position.Longitude);
                MetaDataManager.CollectTagsFromText(product.Name);
            }
            Adapters = adapters;
        }

        /* Event Handlers */
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Subscribed each time the page is navigated to; the handler is detached in Destroy
            // and in the finalizer.
            DataManager.ProductsListChanged += OnProductsListChanged;
        }
        public override void Destroy()
        {
            base.Destroy();
            DataManager.ProductsListChanged -= OnProductsListChanged;
        }
        ~ProductsViewerViewModel()
        {
            DataManager.ProductsListChanged -= OnProductsListChanged;
        }
    }
}
