/*
 * Drives the producers map. On navigation it loads all producers and the category list, with C_ALL
 * put first, while the overlay and busy flags are on. ShownProducers filters Producers by the
 * selected Category and by a case-insensitive name search. Each change to Producers, Category or
 * SearchBarText brings ObservableShownProducers in line with that result by single removals and
 * additions. Three commands switch between the main menu, the categories menu and the search bar,
 * sharing IsMenuOpen and CurrentMenu. Picking a producer navigates to its detail page with the id
 * as xamlParam.
 */
using FFImageLoading;
using TalveTia.Interfaces;
using TalveTia.Models;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TalveTia.ViewModels
{
    public class ProducersMapPageViewModel : ViewModelBase
    {
        // menus
        private string[] _menus = { "main", "categories", "searchBar" };
        private string _currentMenu;
        public string CurrentMenu
        {
            get => _currentMenu;
            set => SetProperty(ref _currentMenu, value);
        }

        public DelegateCommand OpenSearchBarCommand { get; private set; }
        public DelegateCommand OpenMenuCommand { get; private set; }
        public DelegateCommand OpenCategoryMenuCommand { get; private set; }

        private List<Producer> _producers;
        public List<Producer> Producers
        {
            get => _producers;
            set
            {
                SetProperty(ref _producers, value);
                RaisePropertyChanged(nameof(ShownProducers));
                UpdateObservableShownProducers();
            }
        }
        public List<Producer> ShownProducers
        {
            get
            {
                // The category filter applies first, then the name filter, and each is skipped
                // while its value is null. An empty SearchBarText, as set by
                // ClearSearchTextCommand, matches every name, since any string contains the empty
                // string. Example: a search of " Bio" matches "Azienda BIO", because both sides
                // are trimmed and lower-cased.
                var producers = Producers;
                if (Category != null)
                {
                    // A producer is kept when its Categories collection contains the selected
                    // category.
                    producers = producers.Where((producer) => producer.Categories.Contains(Category)).ToList();
                }
                if (SearchBarText != null)
                {
                    producers = producers.Where((producer) => producer.Name.Trim().ToLower().Contains(SearchBarText.Trim().ToLower())).ToList();
                }
                return producers;
            }
        }
        private ObservableCollection<Producer> _observableShownProducers;
        public ObservableCollection<Producer> ObservableShownProducers
        {
            get => _observableShownProducers;
            set => SetProperty(ref _observableShownProducers, value);
        }
        /// <summary>
        /// Works in two passes. It first removes items no longer shown, then appends new ones in
        /// ShownProducers order, so producers that stay keep their position and bound views get
        /// single change notifications. Removals are collected first because changing the
        /// collection while enumerating it throws. Example: shown A, B, C filtered to B, D removes
        /// A and C, then appends D, leaving B, D.
        /// </summary>
        private void UpdateObservableShownProducers()
        {
            if (ObservableShownProducers == null)
            {
                ObservableShownProducers = new ObservableCollection<Producer>();
            }
            var shownProducers = ShownProducers;
            // remove producers
            var toRemove = new List<Producer>();
            foreach (var observableShownProducer in ObservableShownProducers)
            {
                if (!shownProducers.Contains(observableShownProducer))
                {
                    toRemove.Add(observableShownProducer);
                }
            }
            foreach (var producerToRemove in toRemove)
            {
                ObservableShownProducers.Remove(producerToRemove);
            }
            // add producers
            foreach (var producer in shownProducers)
            {
                if (!ObservableShownProducers.Contains(producer))
                {
                    ObservableShownProducers.Add(producer);
                }
            }
        }

        private List<string> _categories;
        public List<string> Categories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }

        private string _searchBarText;
        public string SearchBarText
        {
            get => _searchBarText;
            set
            {
                SetProperty(ref _searchBarText, value);
                RaisePropertyChanged(nameof(ShownProducers));
                UpdateObservableShownProducers();
            }
        }

        private string _category;
        public string Category
        {
            get => _category;
            set
            {
                // Choosing C_ALL stores null, which ShownProducers treats as no category filter.
                // The shown list is raised and synced even when the value did not change.
                if (value == C_ALL)
                {
                    SetProperty(ref _category, null);
                }
                else
                {
                    SetProperty(ref _category, value);
                }
                RaisePropertyChanged(nameof(ShownProducers));
                UpdateObservableShownProducers();
            }
        }

        public DelegateCommand<string> SetCategoryCommand { get; private set; }
        public DelegateCommand<string> OpenProducerDetailCommand { get; private set; }
        public DelegateCommand ClearSearchTextCommand { get; private set; }

        protected IDataManager DataManager { get; private set; }

        public ProducersMapPageViewModel(IGeolocationManager geolocationManager, IDataManager dataManger, IAdManager adManager, INavigationService navigationService) : base(geolocationManager, navigationService, adManager)
        {
            DataManager = dataManger;

            OpenSearchBarCommand = new DelegateCommand(() =>
            {
                // The menu is toggled only when the search bar is already the current panel or the
                // menu is closed. If another panel is open, the command just switches to the
                // search bar and leaves the menu open. The overlay is hidden here, whereas the
                // other two menus show it whenever the menu is open.
                if (CurrentMenu == _menus[2] || !IsMenuOpen)
                {
                    IsMenuOpen = !IsMenuOpen;
                }
                CurrentMenu = _menus[2];
                IsOverlayVisible = false;
            });
            OpenMenuCommand = new DelegateCommand(() =>
            {
                if (CurrentMenu == _menus[0] || !IsMenuOpen)
                {
                    IsMenuOpen = !IsMenuOpen;
                }
                CurrentMenu = _menus[0];
                IsOverlayVisible = IsMenuOpen;
            });
            OpenCategoryMenuCommand = new DelegateCommand(() =>
            {
                // Example: with the main menu open, this keeps the menu open and switches to
                // categories; a second tap closes it, and the overlay follows IsMenuOpen.
                if (CurrentMenu == _menus[1] || !IsMenuOpen)
                {
                    IsMenuOpen = !IsMenuOpen;
                }
                CurrentMenu = _menus[1];
                IsOverlayVisible = IsMenuOpen;
            });

            SetCategoryCommand = new DelegateCommand<string>((string category) =>
            {
                // track via google analytics
                try
                {
                    Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendEvent("Category", "Select", category);
                }
                catch { }

                // Closing the menu and overlay directly means a category pick always returns to
                // the plain map.
                Category = category;
                IsMenuOpen = false;
                IsOverlayVisible = false;
            });

            // This local flag is captured by the command and drops repeated taps while a
            // navigation is running. The finally block clears it even when navigation throws, so
            // the command does not stay blocked.
            bool navigating = false;
            OpenProducerDetailCommand = new DelegateCommand<string>(async (string id) =>
            {
                if (navigating)
                {
                    return;
                }
                navigating = true;
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("xamlParam", id);
                try
                {
                    await NavigationService.NavigateAsync("ProducerDetailPage", parameters);
                }
                finally
                {
                    navigating = false;
                }
            });

            ClearSearchTextCommand = new DelegateCommand(() =>
            {
                SearchBarText = "";
            });
        }

        /// <summary>
        /// Each visit resets the menu, covers the page and reloads producers and categories.
        /// Producers is set before Categories, so the first shown list uses whatever Category and
        /// search text are left from earlier.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            IsMenuOpen = false;
            IsOverlayVisible = true;
            IsBusy = true;

            Producers = await DataManager.GetProducers(true);

            var categories = await DataManager.GetCategories(false);
            // C_ALL goes first so that the first entry clears the filter through the Category
            // setter.
            categories.Insert(0, C_ALL);
            Categories = categories;

            IsOverlayVisible = false;
            IsBusy = false;
        }
    }
}
