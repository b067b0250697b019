/*
 * Builds a page shell that derived pages fill through PageContent: a grid with the page content
 * above an ad banner, covered by a dimming overlay, a menu layer and a busy spinner. The
 * constructor creates and lays out these views once. OnBindingContextChanged then binds them to a
 * ViewModelBase, so the view model's IsMenuOpen, IsOverlayVisible and IsBusy flags decide what is
 * shown. Tapping the menu layer clears both flags, and OnAppearing notifies enclosing MainPage
 * ancestors.
 */
using Xamarin.Forms;
using TalveTia.ViewModels;
using Prism;
using TalveTia.Converters;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace TalveTia.Controls
{
    /// <summary>
    /// Content set in XAML between the page tags goes into the inner _content view rather than
    /// replacing the whole layout grid.
    /// </summary>
    [ContentProperty(nameof(PageContent))]
    public class BaseContentPage : ContentPage
    {
        private BoxView _overlay;

        private ActivityIndicator _busyIndicator;

        private ContentView _content;

        private ContentView _menu;

        private ContentView _banner;

        private Button _titleViewButton;

        public BaseContentPage()
        {
            _overlay = new BoxView
            {
                BackgroundColor = Color.White,
                Opacity = 0.4,
            };

            _busyIndicator = new ActivityIndicator
            {
                Color = Color.FromHex("#64B400"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                WidthRequest = 50,
            };

            _content = new ContentView();

            // With cascading off, the menu's own content still receives input while its binding
            // makes the menu container input transparent.
            _menu = new ContentView
            {
                CascadeInputTransparent = false,
            };
            _banner = new ContentView();

            // Both resource keys must exist in the application's resources, the template must
            // produce a Button, and the second entry must be a ControlTemplate.
            _titleViewButton = (Button)((DataTemplate)Prism.PrismApplicationBase.Current.Resources["titleViewButtonTemplate"]).CreateContent();
            _banner.ControlTemplate = (ControlTemplate)Prism.PrismApplicationBase.Current.Resources["bannerContent"];

            if (Device.RuntimePlatform == Device.iOS)
                _titleViewButton.Margin = new Thickness(0, 8);
            NavigationPage.SetTitleView(this, _titleViewButton);

            Padding = 0;
            BackgroundColor = Color.White;

            var overlayTapped = new TapGestureRecognizer();
            // The recognizer sits on the full-page menu layer, so a tap outside the menu content
            // closes the menu and overlay; OverlayInputTransparent turns this off.
            overlayTapped.Tapped += (sender, args) =>
            {
                if (OverlayInputTransparent)
                    return;
                
                var viewmodel = BindingContext as ViewModelBase;
                if (viewmodel is not null)
                {
                    viewmodel.IsMenuOpen = false;
                    viewmodel.IsOverlayVisible = false;
                }
            };
            _menu.GestureRecognizers.Add(overlayTapped);

            InvalidatePage();
        }

        protected override void OnBindingContextChanged()
        {
            // Any other binding context leaves earlier bindings in place and skips the base
            // handler.
            if (BindingContext is not ViewModelBase)
                return;

            base.OnBindingContextChanged();

            // Paths resolve against the page's binding context, so the view model needs Title,
            // IsOverlayVisible, IsMenuOpen, IsBusy and Ad with a Color.
            _titleViewButton.SetBinding(Button.TextProperty, "Title", BindingMode.Default, new AllCapConverter());
            _overlay.SetBinding(BoxView.IsVisibleProperty, new Binding("IsOverlayVisible"));
            _menu.SetBinding(ContentView.IsVisibleProperty, new Binding("IsMenuOpen"));
            // The menu takes taps only while the overlay is shown; an open menu without the
            // overlay lets touches reach the content below.
            _menu.SetBinding(ContentView.InputTransparentProperty, new Binding("IsOverlayVisible", converter: new BoolNegateConverter()));
            _busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
            _banner.SetBinding(View.IsVisibleProperty, "Ad", converter: new NullToBoolConverter());
            _banner.SetBinding(BackgroundColorProperty, "Ad.Color");
        }

        void InvalidatePage()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star},
                    new RowDefinition { Height = GridLength.Auto}
                }
            };

            // Row 0 (star) holds the content and row 1 (auto) the banner; the last three views
            // span both rows and, added later, draw on top in this order.
            grid.Children.Add(_content, 0, 1, 0, 1);
            grid.Children.Add(_banner, 0, 1, 1, 2);
            grid.Children.Add(_overlay, 0, 1, 0, 2);
            grid.Children.Add(_menu, 0, 1, 0, 2);
            grid.Children.Add(_busyIndicator, 0, 1, 0, 2);
            Content = grid;
        }

        public double BottomMargin
        {
            get => _banner.Padding.Bottom;
            // Replaces the whole padding, so left, top and right become 0; for example 20 gives
            // Thickness(0, 0, 0, 20).
            set => _banner.Padding = new Thickness(0, 0, 0, value);
        }

        public View PageContent
        {
            get => _content.Content;
            set => _content.Content = value;
        }

        public View Menu
        {
            get => _menu.Content;
            set => _menu.Content = value;
        }

        public bool OverlayInputTransparent { get; set; }

        protected override void OnAppearing()
        {
            foreach (var toolBarItem in ToolbarItems)
            {
                if (toolBarItem.StyleId == "blank")
                    toolBarItem.IsEnabled = false;
            }

            base.OnAppearing();

            // Every MainPage among the ancestors is notified, not only the nearest.
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is Views.MainPage mainPage)
                    mainPage.TriggerOverrideBurgerButton();
            }
        }
    }
}
