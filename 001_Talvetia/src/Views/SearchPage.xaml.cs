/*
 * Code-behind that connects the search bar, suggestions and result list to a SearchPageViewModel
 * held in BindingContext. Tapping a suggestion sets the view model's Filter, and focusing the
 * enabled search bar clears both its text and the Filter. Each appearance disables the search bar
 * for one second.
 */
using System;
using System.Threading.Tasks;
using TalveTia.Controls;
using TalveTia.ViewModels;
using Xamarin.Forms;

namespace TalveTia.Views
{
	public partial class SearchPage : BaseContentPage
	{
        public SearchPage()
		{
			InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
                searchBar.Margin = new Thickness(0, 8);

            suggestions.ItemTapped += Suggestions_ItemTapped;
            searchBar.Focused += (sender, args) =>
            {
                // While OnAppearing keeps the bar disabled, focus leaves the text and Filter
                // unchanged.
                if (!searchBar.IsEnabled)
                    return;
                (sender as Entry).Text = String.Empty;
                var viewModel = BindingContext as SearchPageViewModel;
                if (viewModel != null)
                    viewModel.Filter = null;
            };
            list.PropertyChanged += List_PropertyChanged;
		}

        private void List_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new results source scrolls the list back to the top.
            if (e.PropertyName == nameof(list.ItemsSource))
            {
                list.ScrollToTop();
            }
        }

        private void Suggestions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var viewModel = BindingContext as SearchPageViewModel;
            if (viewModel != null)
                viewModel.Filter = e.Item as string;
        }

        protected override void OnAppearing()
        {
            this.searchBar.IsEnabled = false;

            Task.Run(async () =>
            {
                // The delay runs on a worker thread, so re-enabling the bar is sent back to the
                // main thread.
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.searchBar.IsEnabled = true;
                });
            });
            base.OnAppearing();
            // Analytics exceptions are swallowed so that they cannot break the page's appearance.
            try
            {
                Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendView(GetType().Name);
            }
            catch { }
        }
	}
}
