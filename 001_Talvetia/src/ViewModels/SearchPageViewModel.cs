/*
 * Adds a search box to the product list. Typed text produces suggestions from category names and
 * collected tags. Setting Filter switches ShownProducts to either the products of one category or
 * a name search sorted by distance. Categories and cached products are loaded on the first
 * navigation, and both Filter and FindSuggestions read the loaded categories.
 */
using System.Collections.Generic;
using TalveTia.Interfaces;
using Prism.Navigation;
using Prism.Services;
using TalveTia.Utils;
using TalveTia.Models;
using TalveTia.DataTemplates;
using System.Linq;
using System;

namespace TalveTia.ViewModels
{
    public class SearchPageViewModel : ProductsViewerViewModel
    {
        private bool _filterByCategory;
        private List<string> _categories;
        private List<string> _suggestions;
        public List<string> Suggestions { get => _suggestions; set { SetProperty(ref _suggestions, value); RaisePropertyChanged(nameof(ResultsNotFound)); } }
        private string _searchBarText;
        /// <summary>
        /// Every text change recomputes the suggestions and the too-short flag.
        /// </summary>
        public string SearchBarText { get => _searchBarText; set { SetProperty(ref _searchBarText, value); FindSuggestions(); RaisePropertyChanged(nameof(IsTextTooShort)); } }
        private string _filter;
        /// <summary>
        /// Uses a plain field instead of SetProperty. A non-null value is copied into the search
        /// text, and an exact match in the loaded categories selects category filtering over name
        /// matching. It then raises ShownProducts. Null hides the results.
        /// </summary>
        public string Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                if (_filter == null)
                {
                    _filterByCategory = false;
                    ShowResults = false;
                }
                else
                {
                    SearchBarText = _filter;
                    _filterByCategory = _categories.Contains(_filter);
                    ShowResults = true;
                    RaisePropertyChanged(nameof(ShownProducts));
                }
            }
        }
        private bool _showResults;
        public bool ShowResults { get => _showResults; set => SetProperty(ref _showResults, value); }
        /// <summary>
        /// True only for an empty list. Null suggestions, which come from text that is too short or
        /// cleared, do not count as no results.
        /// </summary>
        public bool ResultsNotFound { get => Suggestions != null ? Suggestions?.Count <= 0 : false; }
        /// <summary>
        /// True for one or two characters; empty text is not flagged.
        /// </summary>
        public bool IsTextTooShort { get => !string.IsNullOrEmpty(SearchBarText) && SearchBarText.Length < 3; }

        public override List<TemplateAdapter> ShownProducts
        {
            get
            {
                if (Adapters == null) return null;
                if (Filter == null)
                    return base.ShownProducts;
                if (_filterByCategory)
                    return Adapters.Where((adapter) => adapter.Product.Category?.Contains(Filter) == true).ToList();
                string filter = Filter.Trim().ToLower();
                // Name search is a case-insensitive substring match: filter " Miele " becomes
                // "miele" and matches "Miele di acacia". Results are ordered nearest first.
                return Adapters.Where((adapter) => adapter.Product.Name.Trim().ToLower().Contains(filter)).OrderBy(a => a.Product.Distance).ToList();
            }
        }

        public SearchPageViewModel(IGeolocationManager geolocationManager, IDataManager dataManager, IAdManager adManager, INavigationService navigationService, IPageDialogService dialogService) :
            base(geolocationManager, dataManager, adManager, navigationService, dialogService)
        {

        }

        public override async void OnFirstNavigation(INavigationParameters parameters)
        {
            base.OnFirstNavigation(parameters);
            // Categories are assigned before products load, since filtering and suggestions depend
            // on them.
            _categories = await DataManager.GetCategories(true);
            await LoadProducts(true);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }

        private void FindSuggestions()
        {
            // Clearing the box also clears the filter and hides the results.
            if (string.IsNullOrEmpty(SearchBarText))
                Filter = null;

            if (_searchBarText == null || _searchBarText.Length < 3)
            {
                Suggestions = null;
                return;
            }

            string _text = SearchBarText.Trim().ToLower();
            // Categories are lowercased for matching and are returned lowercased as suggestions.
            List<string> categories = _categories
                .Select(c => c.ToLower())
                .Where(category => category.Trim().Contains(_text))
                .ToList();
            List<string> tags = MetaDataManager.GetMatchingTags(_text);
            // Distinct keeps a single entry for a word found both as a category and as a tag.
            Suggestions = categories.Concat(tags).Distinct().ToList();
        }
    }
}
