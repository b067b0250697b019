/*
 * Shows the user's favourites in two tabs, both filtered from the inherited Adapters. Tab 1 keeps
 * adapters whose producer is preferred, and any other tab keeps those whose product is preferred.
 * The side menu also serves as a category menu. Choosing favourites just closes the menu, while
 * choosing any other category navigates to the products page with that category. On first
 * navigation, products and categories load in parallel, and ShownProducts is raised again once
 * both are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalveTia.DataTemplates;
using TalveTia.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using TalveTia.Models;
using System.Threading.Tasks;
using Plugin.GoogleAnalytics;

namespace TalveTia.ViewModels
{
	public class FavouritesPageViewModel : ProductsViewerViewModel
	{
		private bool _showCategoriesMenu;
		public bool ShowCategoriesMenu
		{
			get => _showCategoriesMenu;
			set => SetProperty(ref _showCategoriesMenu, value);
		}

		public DelegateCommand OpenMenuCommand { get; private set; }
		public DelegateCommand OpenCategoryMenuCommand { get; private set; }
		public DelegateCommand<string> SetCategoryCommand { get; private set; }

		private int _selectedTab;
		public new int SelectedTab
		{
			get => _selectedTab;
			set
			{
				SetProperty(ref _selectedTab, value);
				// ShownProducts depends on the tab, so switching tabs must raise it again for the
				// list to refresh.
				RaisePropertyChanged(nameof(ShownProducts));
			}
		}

		private List<string> _categories;
		public List<string> Categories
		{
			get => _categories;
			set => SetProperty(ref _categories, value);
		}

		public new List<string> Tabs { get; } = new List<string>() { "PRODOTTO", "PRODUTTORE" };

		public override List<TemplateAdapter> ShownProducts
		{
			get
			{
				if (Adapters == null) return null;
				List<TemplateAdapter> list;
				// Any value other than 1 falls back to the product filter. For example, tab 0
				// keeps adapters whose Product.IsPreferred is true.
				if (SelectedTab == 1)
				{
					list = Adapters.Where(adapter => adapter.Producer.IsPreferred).ToList();
				}
				else
				{
					list = Adapters.Where(adapter => adapter.Product.IsPreferred).ToList();
				}

				return list;
			}
		}

		public FavouritesPageViewModel(IGeolocationManager geolocationManager, IDataManager dataManager, IAdManager adManager, INavigationService navigationService, IPageDialogService dialogService) : base(geolocationManager, dataManager, adManager, navigationService, dialogService)
		{
			this.OpenMenuCommand = new DelegateCommand(() =>
			{
				ShowCategoriesMenu = false;
				IsOverlayVisible = !IsOverlayVisible;
				IsMenuOpen = !IsMenuOpen;
			});

			this.OpenCategoryMenuCommand = new DelegateCommand(() =>
			{
				ShowCategoriesMenu = true;
				IsOverlayVisible = !IsOverlayVisible;
				IsMenuOpen = !IsMenuOpen;
			});

			SetCategoryCommand = new DelegateCommand<string>(async s =>
			{
				try { GoogleAnalytics.Current.Tracker.SendEvent("Category", "Select", s); } catch { }

				if (s == C_FAVOURITES)
				{
					IsOverlayVisible = false;
					IsMenuOpen = false;
					return;
				}

				// The navigating flag stops repeated taps from starting several navigations. It is
				// set before the awaited call.
				if (navigating) return;
				navigating = true;

				var parameters = new NavigationParameters();
				parameters.Add("xamlParam", s);
				await NavigationService.NavigateAsync("/MainPage/NavigationPage/ProductsPage", parameters);
			});
		}

		public async override void OnFirstNavigation(INavigationParameters parameters)
		{
			base.OnFirstNavigation(parameters);

			IsOverlayVisible = true;

			// Refresh current products and categories
			// Perform loading on the main thread and categories on a background thread to get this done quicker 
			await Task.WhenAll(LoadProducts(true), Task.Run(async () =>
			{
				// Categories are fetched only once. The three fixed entries are inserted at the
				// front, so the menu lists offers, favourites and all before the loaded
				// categories.
				if (Categories != null) return;

				List<string> cats = await DataManager.GetCategories(false);
				cats.Insert(0, C_OFFERS);
				cats.Insert(1, C_FAVOURITES);
				cats.Insert(2, C_ALL);
				Categories = cats;
			}));

			// This is raised after both tasks finish, so the filtered list reflects the freshly
			// loaded adapters.
			RaisePropertyChanged(nameof(ShownProducts));

			IsOverlayVisible = false;
		}
	}
}
