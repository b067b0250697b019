/*
 * Lists products for the current location with sorting and category filtering. On first navigation
 * it loads products and, only if they are not yet loaded, the categories with C_OFFERS,
 * C_FAVOURITES and C_ALL put in front, then applies a category passed as xamlParam. ShownProducts
 * sorts the inherited Adapters by SortingMode, then filters by Category, and is raised whenever
 * either one changes. Choosing C_FAVOURITES navigates to the favourites page instead of filtering,
 * while C_ALL clears the filter.
 */
using TalveTia.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace TalveTia.ViewModels
{
    public class ProductsPageViewModel : ProductsViewerViewModel
    {
        public DelegateCommand<string> SetCategoryCommand { get; private set; }
        public DelegateCommand OpenMenuCommand { get; private set; }
        public DelegateCommand OpenCategoryMenuCommand { get; private set; }

        private int _sortingMode;
        public int SortingMode
        {
            get => _sortingMode;
            set
            {
                // SetProperty returns true only when the value actually changed, so the list is
                // re-sorted only on a real change.
                if (SetProperty(ref _sortingMode, value))
                {
                    RaisePropertyChanged(nameof(ShownProducts));
                }
            }
        }

        private string _category;
        public string Category
        {
            get => _category;
            set
            {
                if (SetProperty(ref _category, value))
                {
                    RaisePropertyChanged(nameof(ShownProducts));
                }
            }
        }
        /// <summary>
        /// A label's index here is its SortingMode value: 0 is distance, 1 is discount and 2 is
        /// price.
        /// </summary>
        public List<string> SortingModes { get; } = new List<string>() { "DISTANZA", "SCONTO", "PREZZO" };

        private List<string> _categories;
        public List<string> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }

        private bool _showCategoriesMenu;
        public bool ShowCategoriesMenu
        {
            get => _showCategoriesMenu;
            set => SetProperty(ref _showCategoriesMenu, value);
        }

        public override List<TalveTia.DataTemplates.TemplateAdapter> ShownProducts
        {
            get
            {
                if (Adapters == null)
                {
                    return null;
                }

                List<TalveTia.DataTemplates.TemplateAdapter> shownProducts;
                switch (SortingMode)
                {
                    case 0:
                        // Distance mode: nearest first, ties broken by name.
                        shownProducts = Adapters.OrderBy((adapter) => adapter.Product.Distance).ThenBy((adapter) => adapter.Product.Name).ToList();
                        break;
                    case 1:
                        // Discount mode: largest discount first, then nearest, then by name.
                        shownProducts = Adapters.OrderByDescending((adapter) => adapter.Product.Discount).ThenBy((adapter) => adapter.Product.Distance).ThenBy((adapter) => adapter.Product.Name).ToList();
                        break;
                    default:
                        // Price mode, also used for any value above 1. False sorts before true, so
                        // products with a positive BasePrice come first, ordered by
                        // DiscountedPrice ascending. Example: BasePrice 5, 0, 3 with
                        // DiscountedPrice 4, 0, 3 gives the 3, then the 4, then the zero-priced
                        // item last.
                        shownProducts = Adapters.OrderBy((adapter) => adapter.Product.BasePrice <= 0).ThenBy((adapter) => adapter.Product.DiscountedPrice).ThenBy((adapter) => adapter.Product.Distance).ThenBy((adapter) => adapter.Product.Name).ToList();
                        break;
                }

                // Filtering runs after sorting, so the order is kept. Null or empty means no
                // filter. C_OFFERS keeps products with Discount above zero. Any other value keeps
                // products whose Category contains it.
                switch (Category)
                {
                    case null:
                    case "":
                        break;
                    case C_OFFERS:
                        shownProducts = shownProducts.Where((adapter) => adapter.Product.Discount > 0).ToList();
                        break;
                    default:
                        shownProducts = shownProducts.Where((adapter) => adapter.Product.Category.Contains(Category)).ToList();
                        break;
                }
                return shownProducts;
            }
        }

        public ProductsPageViewModel(IGeolocationManager geolocationManager, IDataManager dataManager, IAdManager adManager, INavigationService navigationService, IPageDialogService dialogService) : base(geolocationManager, dataManager, adManager, navigationService, dialogService)
        {
            SetCategoryCommand = new DelegateCommand<string>(async (string category) =>
            {
                // track via google analytics
                try
                {
                    Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendEvent("Category", "Select", category);
                }
                catch { }
                // Favourites live on a separate page, so Category and the menu flags are left
                // untouched here.
                if (category == C_FAVOURITES)
                {
                    await NavigationService.NavigateAsync("/MainPage/NavigationPage/FavouritesPage");
                }
                else
                {
                    if (category == C_ALL)
                    {
                        // C_ALL maps to null, which is the no-filter case in ShownProducts.
                        category = null;
                    }
                    Category = category;
                    IsMenuOpen = false;
                    IsOverlayVisible = false;
                }
            });

            OpenMenuCommand = new DelegateCommand(() =>
            {
                // Ignored while loading. Both flags are toggled rather than set, so a second tap
                // closes the menu. The two commands differ only in which list ShowCategoriesMenu
                // selects, so tapping the other one while the menu is open switches the list and
                // closes the menu.
                if (IsBusy)
                {
                    return;
                }
                ShowCategoriesMenu = false;
                IsOverlayVisible = !IsOverlayVisible;
                IsMenuOpen = !IsMenuOpen;
            });

            OpenCategoryMenuCommand = new DelegateCommand(() =>
            {
                if (IsBusy)
                {
                    return;
                }
                ShowCategoriesMenu = true;
                IsOverlayVisible = !IsOverlayVisible;
                IsMenuOpen = !IsMenuOpen;
            });
        }

        /// <summary>
        /// Runs only on first navigation. Products and categories load in parallel, and the
        /// categories task skips its work when Categories is already set. The xamlParam category is
        /// applied after both finish, with C_ALL meaning no filter; a parameter that is not a
        /// string is ignored.
        /// </summary>
        public override async void OnFirstNavigation(INavigationParameters parameters)
        {
            base.OnFirstNavigation(parameters);

            IsMenuOpen = false;
            IsOverlayVisible = true;
            IsBusy = true;

            await Task.WhenAll(LoadProducts(false),
            // load product categories
            Task.Run(async () =>
            {
                if (Categories != null)
                {
                    return; // already loaded
                }
                var categories = await DataManager.GetCategories(false);
                // Fixed order in front of the loaded categories: offers at 0, favourites at 1, all
                // at 2.
                categories.Insert(0, C_OFFERS);
                categories.Insert(1, C_FAVOURITES);
                categories.Insert(2, C_ALL);
                Categories = categories;
            }));
            if (parameters.TryGetValue("xamlParam", out object xamlParam))
            {
                if (xamlParam is string category)
                {
                    if (category == C_ALL)
                    {
                        category = null;
                    }
                    Category = category;
                }
            }
            IsOverlayVisible = false;
            IsBusy = false;
        }
    }
}
