/*
 * Builds a product card's view tree in code and returns its root AbsoluteLayout. The card has an
 * image in the top half, a discount badge over a flag, the name and distance, a price row with a
 * favorite toggle, and two action buttons along the bottom. Every binding resolves against the
 * BindingContext taken from the templated parent, so paths like Product.*, Producer.Id and
 * ViewModel.* must exist on that object. Fonts, styles and converters come from Resource, which
 * searches parentValues before application resources. Image sources come from ImageFromString.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.DataTemplates {
    public partial class ProductTemplatesDictionary : ResourceDictionary {
        private sealed partial class ProductBigTemplateLoader {
            internal object LoadDataTemplate() {
                var layout = new AbsoluteLayout();
                // Copies the templated parent's BindingContext onto the root, so every child
                // binding below inherits it rather than any context set on the layout directly.
                layout.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
                // The markup extension is invoked by hand with a null service provider, and its
                // result is unboxed straight to double; a value of another type would throw
                // InvalidCastException here.
                layout.HeightRequest = (double)((IMarkupExtension)new global::TalveTia.Controls.CellHeightExtension { Text = "2" }).ProvideValue(null);
                layout.BackgroundColor = new Color(0.9137254953384399, 0.9137254953384399, 0.929411768913269, 1);
                layout.Margin = new Thickness(6, 4);
                layout.Padding = new Thickness(3);

                // A tap anywhere on the card not consumed by a child runs
                // ViewModel.OpenDetailCommand with the whole Product as parameter.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.OpenDetailCommand"));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Product"));
                layout.GestureRecognizers.Add(tapGesture);

                var productImage = new FFImageLoading.Forms.CachedImage {
                    LoadingPlaceholder = ImageFromString("blank"),
                    Aspect = Aspect.AspectFill,
                    DownsampleHeight = 256,
                    Margin = new Thickness(0, 0, 0, 3),
                };
                productImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Product.ImageUrl"));
                // With AbsoluteLayoutFlags.All every bounds value is a fraction of the card, so
                // the product image spans the full width and the top half.
                AbsoluteLayout.SetLayoutBounds(productImage, new Rectangle(0, 0, 1, 0.5));
                AbsoluteLayout.SetLayoutFlags(productImage, AbsoluteLayoutFlags.All);
                layout.Children.Add(productImage);

                var flagImage = new FFImageLoading.Forms.CachedImage {
                    Aspect = Aspect.AspectFit,
                    LoadingPlaceholder = ImageFromString("blank"),
                    Source = ImageFromString("flag"),
                    Margin = new Thickness(-3, 0, 0, 0),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    DownsampleToViewSize = true,
                    HeightRequest = 35,
                };
                // Only width is proportional here, so x=0 and y=8 are absolute units, width is
                // half the card and height is a fixed 35.
                AbsoluteLayout.SetLayoutBounds(flagImage, new Rectangle(0, 8, 0.5, 35));
                AbsoluteLayout.SetLayoutFlags(flagImage, AbsoluteLayoutFlags.WidthProportional);
                layout.Children.Add(flagImage);

                var discountStack = new StackLayout {
                    Margin = new Thickness(0, 0, 0, 0),
                    HeightRequest = 35,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 1),
                    Spacing = 0,
                };
                // Uses the same bounds as the flag image. Because it is added to the layout after
                // the flag, the discount text is drawn on top of it.
                AbsoluteLayout.SetLayoutBounds(discountStack, new Rectangle(0, 8, 0.5, 35));
                AbsoluteLayout.SetLayoutFlags(discountStack, AbsoluteLayoutFlags.WidthProportional);

                var discountLabel = new Label {
                    HorizontalTextAlignment = TextAlignment.End,
                    WidthRequest = 44,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 22,
                    TextColor = Color.White,
                    FontFamily = (string)Resource("BoldFont"),
                };
                // The format prefixes a minus sign, and the separate "%" label completes the
                // badge; for example, a Discount of 30 renders as "-30" followed by "%".
                discountLabel.SetBinding(Label.TextProperty, new Binding("Product.Discount", stringFormat: "-{0:G}"));
                discountStack.Children.Add(discountLabel);

                var percentLabel = new Label {
                    Text = "%",
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 3, 0, 0),
                    FontFamily = (string)Resource("NormalFont"),
                };
                discountStack.Children.Add(percentLabel);
                layout.Children.Add(discountStack);

                // A white box behind the lower half of the card. For a proportional y of 1 with
                // height 0.5, x is unchanged and y = (H - 0.5H) * 1 = 0.5H, so it fills from
                // mid-height to the bottom.
                var separator = new BoxView {
                    Color = Color.White,
                };
                AbsoluteLayout.SetLayoutBounds(separator, new Rectangle(0, 1, 1, 0.5));
                AbsoluteLayout.SetLayoutFlags(separator, AbsoluteLayoutFlags.All);
                layout.Children.Add(separator);

                var infoStack = new StackLayout {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = new Thickness(6, 6, 6, 0),
                };
                // Proportional y places the child at (H - h) * y. Here (1 - 0.143) * 0.583 ≈
                // 0.4996, so the name block starts right under the image and occupies about 14% of
                // the height.
                AbsoluteLayout.SetLayoutBounds(infoStack, new Rectangle(0, 0.583, 1, 0.143));
                AbsoluteLayout.SetLayoutFlags(infoStack, AbsoluteLayoutFlags.All);

                var nameLabel = new Label {
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 22,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                // The name text passes through the converter registered as "allCap".
                // TailTruncation keeps a long name on one line ending in an ellipsis.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Product.Name", converter: (IValueConverter)Resource("allCap")));
                // Style is assigned after the initializer's properties. Values set directly on the
                // label take precedence over the style's setters.
                nameLabel.Style = (Style)Resource("labelStyle");
                nameLabel.FontFamily = (string)Resource("BoldFont");
                infoStack.Children.Add(nameLabel);

                var distanceLabel = new Label {
                    FontSize = 18,
                    Margin = new Thickness(0, -3, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                };
                distanceLabel.Style = (Style)Resource("labelStyle");
                // Visibility of the whole distance line comes from the "NaNToBool" converter
                // applied to Product.Distance, independent of the text binding below.
                distanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Product.Distance", converter: (IValueConverter)Resource("NaNToBool")));

                var distancePrefix = new Span {
                    Text = "Lo trovi a ",
                    FontFamily = (string)Resource("LightFont"),
                };
                // A FormattedString mixes a light prefix span with a bold value span inside one
                // label, so the two fonts flow on the same line.
                var formattedText = new FormattedString();
                formattedText.Spans.Add(distancePrefix);

                var distanceValue = new Span {
                    FontSize = 18,
                    FontFamily = (string)Resource("BoldFont"),
                };
                // The custom format keeps one decimal; a Distance of 2.345 renders as "2.3 Km".
                distanceValue.SetBinding(Span.TextProperty, new Binding("Product.Distance", stringFormat: "{0:0.0} Km"));
                formattedText.Spans.Add(distanceValue);

                distanceLabel.FormattedText = formattedText;
                infoStack.Children.Add(distanceLabel);
                layout.Children.Add(infoStack);

                var basePriceLabel = new Label {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                basePriceLabel.SetBinding(Label.TextProperty, new Binding("Product.BasePriceLabel"));
                basePriceLabel.Style = (Style)Resource("labelStyle");
                basePriceLabel.FontFamily = (string)Resource("LightFont");
                basePriceLabel.Margin = new Thickness(6, 0, 0, 0);
                basePriceLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // The price row sits at y = (1 - 0.214) * 0.818 ≈ 0.643H and ends at about 0.857H,
                // directly above the buttons. The base price takes the left 40% of the width.
                AbsoluteLayout.SetLayoutBounds(basePriceLabel, new Rectangle(0, 0.818, 0.4, 0.214));
                AbsoluteLayout.SetLayoutFlags(basePriceLabel, AbsoluteLayoutFlags.All);
                layout.Children.Add(basePriceLabel);

                var discountedPriceLabel = new Label {
                    FontSize = 24,
                    TextColor = new Color(0.9176470637321472, 0.35686275362968445, 0.0470588244497776, 1),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = (string)Resource("BoldFont"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(6, 0, 39, 0),
                };
                discountedPriceLabel.SetBinding(Label.TextProperty, new Binding("Product.DiscountedPriceLabel"));
                // A proportional x of 1 with width 0.6 gives x = (W - 0.6W) * 1 = 0.4W, so this
                // label fills the right 60%. Its right margin of 39 leaves room for the favorite
                // icon.
                AbsoluteLayout.SetLayoutBounds(discountedPriceLabel, new Rectangle(1, 0.818, 0.6, 0.214));
                AbsoluteLayout.SetLayoutFlags(discountedPriceLabel, AbsoluteLayoutFlags.All);
                layout.Children.Add(discountedPriceLabel);

                var favoriteImage = new FFImageLoading.Forms.CachedImage {
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true,
                    HorizontalOptions = LayoutOptions.End,
                    LoadingPlaceholder = ImageFromString("blank"),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Margin = new Thickness(0, 0, 9, 0),
                };
                // The icon source is derived from Product.IsPreferred through the "sourceToToggle"
                // converter, one way, so the image follows the flag but never writes back.
                favoriteImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Product.IsPreferred", BindingMode.OneWay, (IValueConverter)Resource("sourceToToggle")));
                // AiForms AddCommand attached properties make the image tappable. Tapping runs
                // ToggleFavoriteCommand with the Product, showing the given effect color as touch
                // feedback.
                favoriteImage.SetBinding(global::AiForms.Effects.AddCommand.CommandProperty, new Binding("ViewModel.ToggleFavoriteCommand"));
                favoriteImage.SetBinding(global::AiForms.Effects.AddCommand.CommandParameterProperty, new Binding("Product"));
                favoriteImage.SetValue(global::AiForms.Effects.AddCommand.EffectColorProperty, new Color(0.9764705896377563, 0.9764705896377563, 0.9764705896377563, 0.3333333432674408));
                // Position and height are proportional while width is an absolute 39, pinning a
                // fixed-width slot to the right edge of the price row, matching the price label's
                // right margin.
                AbsoluteLayout.SetLayoutBounds(favoriteImage, new Rectangle(1, 0.818, 39, 0.214));
                AbsoluteLayout.SetLayoutFlags(favoriteImage, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
                layout.Children.Add(favoriteImage);

                // The stack acts as a button through the AddCommand effect below. Its margins (6
                // outer, 3 inner) pair with the map button's (3 inner, 6 outer) to give an even
                // 6-unit gap between the two halves.
                var callButton = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(6, 5),
                    Margin = new Thickness(6, 0, 3, 6),
                    HeightRequest = 38,
                    BackgroundColor = new Color(0.3921568691730499, 0.7058823704719543, 0, 1),
                };
                // x=0 and width 0.5 take the left half; y=1 with height 0.143 anchors the button
                // to the bottom seventh of the card, where the price row ends.
                AbsoluteLayout.SetLayoutBounds(callButton, new Rectangle(0, 1, 0.5, 0.143));
                AbsoluteLayout.SetLayoutFlags(callButton, AbsoluteLayoutFlags.All);
                callButton.SetBinding(global::AiForms.Effects.AddCommand.CommandProperty, new Binding("ViewModel.CallCommand"));
                // The parameter path is Producer.Id on the card's context, not a path under
                // Product as the tap and favorite bindings use.
                callButton.SetBinding(global::AiForms.Effects.AddCommand.CommandParameterProperty, new Binding("Producer.Id"));
                callButton.SetValue(global::AiForms.Effects.AddCommand.EffectColorProperty, new Color(0.5686274766921997, 0.7058823704719543, 0.4000000059604645, 1));

                var callIcon = new FFImageLoading.Forms.CachedImage {
                    Source = ImageFromString("call"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LoadingPlaceholder = ImageFromString("blank"),
                };
                callButton.Children.Add(callIcon);

                var callLabel = new Label {
                    Text = "Chiama",
                    FontFamily = (string)Resource("NormalFont"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    TextColor = Color.White,
                };
                callButton.Children.Add(callLabel);
                layout.Children.Add(callButton);

                var mapButton = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(6, 5),
                    Margin = new Thickness(3, 0, 6, 6),
                    HeightRequest = 38,
                    BackgroundColor = new Color(0.3921568691730499, 0.7058823704719543, 0, 1),
                };
                // x=1 with width 0.5 resolves to x = (W - 0.5W) * 1 = 0.5W, so the navigate button
                // fills the right half of the bottom band.
                AbsoluteLayout.SetLayoutBounds(mapButton, new Rectangle(1, 1, 0.5, 0.143));
                AbsoluteLayout.SetLayoutFlags(mapButton, AbsoluteLayoutFlags.All);
                mapButton.SetBinding(global::AiForms.Effects.AddCommand.CommandProperty, new Binding("ViewModel.OpenMapCommand"));
                mapButton.SetBinding(global::AiForms.Effects.AddCommand.CommandParameterProperty, new Binding("Producer.Id"));
                mapButton.SetValue(global::AiForms.Effects.AddCommand.EffectColorProperty, new Color(0.5686274766921997, 0.7058823704719543, 0.4000000059604645, 1));

                var mapIcon = new FFImageLoading.Forms.CachedImage {
                    Source = ImageFromString("map"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LoadingPlaceholder = ImageFromString("blank"),
                };
                mapButton.Children.Add(mapIcon);

                var mapLabel = new Label {
                    Text = "Naviga",
                    FontFamily = (string)Resource("NormalFont"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    TextColor = Color.White,
                };
                mapButton.Children.Add(mapLabel);
                layout.Children.Add(mapButton);

                return layout;
            }

            /// <summary>
            /// Each call creates a new FFImageLoading ImageSourceConverter and converts the string
            /// as written, so the same names used repeatedly yield separate ImageSource instances.
            /// </summary>
            private static ImageSource ImageFromString(string value) {
                return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
            }

            /// <summary>
            /// Resolves a key to the first match while walking parentValues in order. Each entry is
            /// checked as a ResourceDictionary and as a VisualElement whose Resources is not null.
            /// Any hit is passed through PlatformValue.
            /// </summary>
            private object Resource(string key) {
                object value;
                foreach (var parent in parentValues) {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                        return PlatformValue(value);
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return PlatformValue(value);
                }
                // With no match in any parent, the lookup falls back to the application-wide
                // dictionary. Callers cast the result to string, Style or IValueConverter, so a
                // value of the wrong type throws InvalidCastException at the call site.
                return PlatformValue(Application.Current.Resources[key]);
            }
        }
    }
}
