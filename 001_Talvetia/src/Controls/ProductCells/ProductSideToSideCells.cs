/*
 * Shows two products side by side in one cell. Each half has an image on top and the name, prices
 * and call/navigate buttons below. Assigning MultiProduct fires the change callback, which
 * rebuilds every child through GenerateDualLayout. The child views use the cell itself as
 * BindingContext and bind through paths that start at MultiProduct, so values are read from the
 * row through this cell's property. The GenerateLayout override draws nothing; all content comes
 * from the dual layout.
 */
using Xamarin.Forms;

namespace TalveTia.Controls.ProductCells
{
    class ProductSideToSideCells : ProductCellBase
    {
        /// <summary>
        /// Two-way and null by default. The callback runs only when the value changes, so no dual
        /// layout is built until a row is assigned.
        /// </summary>
        public static readonly BindableProperty MultiProductProperty =
               BindableProperty.Create("MultiProduct", typeof(MultiProductRow), typeof(ProductSideToSideCells), null,
               BindingMode.TwoWay, null, OnMultiProductChanged);

        private static void OnMultiProductChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Ignores any bindable object that is not this cell type.
            if (bindable is ProductSideToSideCells cell)
            {
                cell.GenerateDualLayout();
            }
        }

        public MultiProductRow MultiProduct
        {
            get { return (MultiProductRow)GetValue(MultiProductProperty); }
            set { SetValue(MultiProductProperty, value); }
        }

        public ProductSideToSideCells(double PageWidth) : base(PageWidth)
        {
        }

        protected override void GenerateLayout() { }

        protected void GenerateDualLayout()
        {
            // Height follows the page width; for example, a width of 360 gives a height of 200. It
            // is set before the null check, so an empty row keeps its size.
            HeightRequest = PageWidth / 1.8;
            // Clearing first stops a reassigned row from stacking new views on top of the old
            // ones.
            Children.Clear();
            Margin = new Thickness(6, 4.5);
            BackgroundColor = Color.White;
            // A null row leaves a blank white cell.
            if (MultiProduct == null) return;
            if (MultiProduct.first != null)
            {
                // Grey panel over the full left half. Its 4.5 right margin plus the right panel's
                // 4.5 left margin leaves a 9-unit gap between the halves.
                Children.Add(new BoxView
                {
                    Color = BACKGROUND_COLOR,
                    Margin = new Thickness(0, 0, 4.5, 0)
                }, new Rectangle(0, 0, 0.5, 1), AbsoluteLayoutFlags.All);
                // Proportional bounds split each half vertically: the image takes the top 56%, and
                // the info at y=1 is anchored to the bottom 44%. With a height of 200, that is 112
                // and 88.
                Children.Add(GetProductImage("MultiProduct.first", true), new Rectangle(0, 0, 0.5, 0.56), AbsoluteLayoutFlags.All);
                Children.Add(GetProductInfo("MultiProduct.first", true), new Rectangle(0, 1, 0.5, 0.44), AbsoluteLayoutFlags.All);
            }
            // Checked separately from first, so a row with only a second product fills the right
            // half and leaves the left half empty.
            if (MultiProduct.second != null)
            {
                // With proportional flags, x=1 and width 0.5 put this panel flush against the
                // right edge.
                Children.Add(new BoxView
                {
                    Color = BACKGROUND_COLOR,
                    Margin = new Thickness(4.5, 0, 0, 0)
                }, new Rectangle(1, 0, 0.5, 1), AbsoluteLayoutFlags.All);
                Children.Add(GetProductImage("MultiProduct.second", false), new Rectangle(1, 0, 0.5, 0.56), AbsoluteLayoutFlags.All);
                Children.Add(GetProductInfo("MultiProduct.second", false), new Rectangle(1, 1, 0.5, 0.44), AbsoluteLayoutFlags.All);
            }
        }

        /// <summary>
        /// Image for one product. Bindings resolve against the cell, using the given path prefix.
        /// </summary>
        private View GetProductImage(string baseBindingPath, bool left)
        {
            FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage
            {
                BackgroundColor = Color.White,
                DownsampleHeight = 256,
                Aspect = Aspect.AspectFill,
                BindingContext = this
            };
            image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, baseBindingPath + ".Product.ImageUrl");
            // A tap runs the item's ViewModel OpenDetailCommand with the Product as its parameter;
            // the effect colour gives touch feedback.
            image.SetBinding(AiForms.Effects.AddCommand.CommandProperty, baseBindingPath + ".ViewModel.OpenDetailCommand");
            image.SetBinding(AiForms.Effects.AddCommand.CommandParameterProperty, baseBindingPath + ".Product");
            AiForms.Effects.AddCommand.SetEffectColor(image, Color.LightGreen);
            // Margins are wider on the inner edge (7.5) than the outer edge (3), which keeps the
            // two images apart.
            if (left)
            {
                image.Margin = new Thickness(3, 3, 7.5, 3);
            }
            else
            {
                image.Margin = new Thickness(7.5, 3, 3, 3);
            }
            return image;
        }

        /// <summary>
        /// Builds the text column stacked vertically: the bold name, a row with the base and
        /// discounted prices, then a row with the call and map buttons.
        /// </summary>
        private View GetProductInfo(string baseBindingPath, bool left)
        {
            StackLayout layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                Padding = 4,
                Spacing = 4,
                BindingContext = this
            };
            Label description = new Label
            {
                FontFamily = (Prism.PrismApplicationBase.Current.Resources["BoldFont"] as OnPlatform<string>),
                TextColor = Color.Black,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Start,
                BindingContext = this
            };
            // The name goes through the app-level "allCap" converter before display.
            description.SetBinding(Label.TextProperty, baseBindingPath + ".Product.Name", converter: Prism.PrismApplicationBase.Current.Resources["allCap"] as IValueConverter);
            layout.Children.Add(description);
            // FillAndExpand makes the price row take the spare height, which pushes the
            // End-aligned button row to the bottom.
            StackLayout pricesLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 4,
                Orientation = StackOrientation.Horizontal,
                BindingContext = this,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Label price = new Label
            {
                FontSize = 10,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontFamily = (Prism.PrismApplicationBase.Current.Resources["LightFont"] as OnPlatform<string>)
            };
            price.SetBinding(Label.TextProperty, baseBindingPath + ".Product.BasePriceLabel");
            pricesLayout.Children.Add(price);
            // The discounted price fills the width left after the base price and is centred inside
            // it.
            Label discounted = new Label
            {
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#EA5B0C"),
                FontFamily = (Prism.PrismApplicationBase.Current.Resources["BoldFont"] as OnPlatform<string>)
            };
            discounted.SetBinding(Label.TextProperty, baseBindingPath + ".Product.DiscountedPriceLabel");
            pricesLayout.Children.Add(discounted);
            layout.Children.Add(pricesLayout);
            StackLayout buttonLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 4,
                Orientation = StackOrientation.Horizontal,
                BindingContext = this,
                VerticalOptions = LayoutOptions.End
            };
            // GetButton comes from the base class. Both buttons pass the Producer Id, a sibling of
            // Product on the row item, rather than a product value.
            var call = GetButton("call", "Chiama", 9, baseBindingPath + ".ViewModel.CallCommand", baseBindingPath + ".Producer.Id");
            call.HeightRequest = 18;
            call.HorizontalOptions = LayoutOptions.FillAndExpand;
            var map = GetButton("map", "Naviga", 9, baseBindingPath + ".ViewModel.OpenMapCommand", baseBindingPath + ".Producer.Id");
            // Both buttons share the row width equally and are fixed at a height of 18.
            map.HorizontalOptions = LayoutOptions.FillAndExpand;
            map.HeightRequest = 18;
            buttonLayout.Children.Add(call);
            buttonLayout.Children.Add(map);
            layout.Children.Add(buttonLayout);
            // The inner margin (9) is larger than the outer one (3), mirroring the image margins.
            if (left)
            {
                layout.Margin = new Thickness(3, 0, 9, 3);
            }
            else
            {
                layout.Margin = new Thickness(9, 0, 3, 3);
            }
            return layout;
        }
    }
}
