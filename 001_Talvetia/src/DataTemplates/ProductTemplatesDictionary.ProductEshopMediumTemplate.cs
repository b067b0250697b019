/*
 * Builds, in code, the view tree for one medium-sized product card and returns its root.
 * LoadDataTemplate creates an AbsoluteLayout and places four blocks on it with proportional
 * bounds: a product image with a flag and discount overlay, a name and distance panel below it,
 * and a right-hand column with prices, a favorite toggle and three action buttons made by
 * CreateActionButton. Every binding path starts at Product, ViewModel or Producer, so the
 * inherited binding context must expose those members. Fonts, styles and converters come by key
 * from Application.Current.Resources through FindResource, so they must be registered before a
 * card is built.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using AiForms.Effects;
using TalveTia.Controls;
using TalveTia.Converters;

namespace TalveTia.DataTemplates
{
    public partial class ProductTemplatesDictionary
    {
        private sealed partial class ProductEshopMediumTemplateLoader
        {
            /// <summary>
            /// Called once per card; each call builds a new, independent tree of views, so no view
            /// is shared between cards.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new AbsoluteLayout();
                // Takes the templated parent's BindingContext as this root's context, so every
                // relative path below, such as "Product.Name", resolves against the item the host
                // shows.
                root.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
                // The height comes from the CellHeightExtension markup extension, called directly
                // with a null service provider, and its result is cast to double, so it must yield
                // a double.
                root.HeightRequest = (double)((IMarkupExtension)new CellHeightExtension { Text = "1" }).ProvideValue(null);
                root.BackgroundColor = Color.FromRgb(233, 233, 237);
                root.Margin = new Thickness(6, 4);
                root.Padding = new Thickness(3);

                // Tapping anywhere on the card not handled by a child runs the view model's
                // OpenDetailCommand, with the whole Product as the parameter.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "ViewModel.OpenDetailCommand");
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Product");
                root.GestureRecognizers.Add(tap);

                var productImage = new CachedImage
                {
                    LoadingPlaceholder = "blank",
                    Aspect = Aspect.AspectFill,
                    DownsampleHeight = 256,
                    Margin = new Thickness(0, 0, 0, 3)
                };
                productImage.SetBinding(CachedImage.SourceProperty, "Product.ImageUrl");
                // With all flags proportional, the image sits at the top left and takes 60% of the
                // width and 66% of the height, leaving 34% for the info panel below.
                AbsoluteLayout.SetLayoutBounds(productImage, new Rectangle(0, 0, 0.6, 0.66));
                AbsoluteLayout.SetLayoutFlags(productImage, AbsoluteLayoutFlags.All);
                root.Children.Add(productImage);

                var flagImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    Source = "flag",
                    LoadingPlaceholder = "blank",
                    Margin = new Thickness(-3, 0, 0, 0),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    DownsampleToViewSize = true,
                    HeightRequest = 35
                };
                // Only the width is proportional: x 0 and y 8 are in device units, the width is
                // half the card and the height is a fixed 35, matching HeightRequest.
                AbsoluteLayout.SetLayoutBounds(flagImage, new Rectangle(0, 8, 0.5, 35));
                AbsoluteLayout.SetLayoutFlags(flagImage, AbsoluteLayoutFlags.WidthProportional);
                root.Children.Add(flagImage);

                var discountLayout = new StackLayout
                {
                    HeightRequest = 35,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 1),
                    Spacing = 0
                };
                // These bounds are the same as the flag's, and the layout is added after it, so
                // the discount text is drawn on top of the flag image.
                AbsoluteLayout.SetLayoutBounds(discountLayout, new Rectangle(0, 8, 0.5, 35));
                AbsoluteLayout.SetLayoutFlags(discountLayout, AbsoluteLayoutFlags.WidthProportional);

                var discountLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    WidthRequest = 44,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 22,
                    TextColor = Color.White,
                    FontFamily = (string)FindResource("BoldFont")
                };
                // The "G" format plus the separate "%" label gives, for a Discount of 20, the text
                // "-20" followed by "%", read as "-20%".
                discountLabel.SetBinding(Label.TextProperty, new Binding("Product.Discount", stringFormat: "-{0:G}"));
                discountLayout.Children.Add(discountLabel);

                // The percent sign is its own label with a 3-unit top margin, so it can use a
                // different font from the number.
                discountLayout.Children.Add(new Label
                {
                    Text = "%",
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 3, 0, 0),
                    FontFamily = (string)FindResource("NormalFont")
                });
                root.Children.Add(discountLayout);

                var infoLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(5, 8, 5, 8)
                };
                // Y of 1 in proportional mode pins the panel to the bottom edge; with 0.34 height
                // it fills the space the 0.66-high image leaves.
                AbsoluteLayout.SetLayoutBounds(infoLayout, new Rectangle(0, 1, 0.6, 0.34));
                AbsoluteLayout.SetLayoutFlags(infoLayout, AbsoluteLayoutFlags.All);

                var nameLabel = new Label
                {
                    FontSize = 18,
                    FontFamily = (string)FindResource("BoldFont"),
                    Style = (Style)FindResource("labelStyle"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The name passes through the "allCap" converter from resources; long names are
                // cut at the end by TailTruncation.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Product.Name", converter: (IValueConverter)FindResource("allCap")));
                infoLayout.Children.Add(nameLabel);

                var distanceSpan = new Span
                {
                    FontSize = 12,
                    FontFamily = (string)FindResource("BoldFont")
                };
                // Only this span is bound; a Distance of 3.456 shows as "3.5 Km" after the fixed
                // "Lo trovi a " span.
                distanceSpan.SetBinding(Span.TextProperty, new Binding("Product.Distance", stringFormat: "{0:0.0} Km"));

                var distanceText = new FormattedString();
                distanceText.Spans.Add(new Span
                {
                    Text = "Lo trovi a ",
                    FontFamily = (string)FindResource("LightFont")
                });
                distanceText.Spans.Add(distanceSpan);

                var distanceLabel = new Label
                {
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("labelStyle"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0),
                    FormattedText = distanceText
                };
                // Visibility is driven by Distance through the "NaNToBool" converter, so the whole
                // line can be hidden while the text binding stays in place.
                distanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Product.Distance", converter: (IValueConverter)FindResource("NaNToBool")));
                infoLayout.Children.Add(distanceLabel);
                root.Children.Add(infoLayout);

                var sideLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(5),
                    Margin = new Thickness(3, 0, 0, 0)
                };
                // X and y of 1 right-align and bottom-align the column; it takes 40% of the width
                // and the full height, beside both the image and the info panel.
                AbsoluteLayout.SetLayoutBounds(sideLayout, new Rectangle(1, 1, 0.4, 1));
                AbsoluteLayout.SetLayoutFlags(sideLayout, AbsoluteLayoutFlags.All);

                var basePriceLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 8, 0, 3),
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("labelStyle"),
                    FontFamily = (string)FindResource("LightFont")
                };
                // The label shows a text property of Product as given, with no format string or
                // converter applied here.
                basePriceLabel.SetBinding(Label.TextProperty, "Product.BasePriceLabel");
                sideLayout.Children.Add(basePriceLabel);

                var priceLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var discountedPriceLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 22,
                    Margin = new Thickness(0, 3, 0, 0),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromRgb(234, 91, 12),
                    Style = (Style)FindResource("labelStyle"),
                    FontFamily = (string)FindResource("BoldFont")
                };
                // The discounted price is bound to a text property of Product, like the base
                // price, so any formatting must already be in that value.
                discountedPriceLabel.SetBinding(Label.TextProperty, "Product.DiscountedPriceLabel");
                priceLayout.Children.Add(discountedPriceLabel);

                var favoriteImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = "blank",
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 2, 0, 0),
                    HeightRequest = 28
                };
                // The image source is derived from the IsPreferred flag by the "sourceToToggle"
                // converter; OneWay means the image never writes back to Product.
                favoriteImage.SetBinding(CachedImage.SourceProperty, new Binding("Product.IsPreferred", BindingMode.OneWay, (IValueConverter)FindResource("sourceToToggle")));
                // The AddCommand effect makes the image itself act as a button, and
                // ToggleFavoriteCommand receives the Product as its parameter.
                favoriteImage.SetBinding(AddCommand.CommandProperty, "ViewModel.ToggleFavoriteCommand");
                favoriteImage.SetBinding(AddCommand.CommandParameterProperty, "Product");
                favoriteImage.SetValue(AddCommand.EffectColorProperty, Color.FromRgba(249, 249, 249, 85));
                priceLayout.Children.Add(favoriteImage);
                sideLayout.Children.Add(priceLayout);

                // The three buttons stack vertically below the price row in the order buy, call,
                // navigate; each passes Producer.Id, not Product, to its command.
                sideLayout.Children.Add(CreateActionButton("ViewModel.OpenEshopCommand", "carrello", "Compra"));
                sideLayout.Children.Add(CreateActionButton("ViewModel.CallCommand", "call", "Chiama"));
                sideLayout.Children.Add(CreateActionButton("ViewModel.OpenMapCommand", "map", "Naviga"));
                root.Children.Add(sideLayout);

                return root;
            }

            /// <summary>
            /// Builds one green row with an icon and a centered white caption; commandPath is a
            /// binding path, resolved against the card's inherited binding context.
            /// </summary>
            private static StackLayout CreateActionButton(string commandPath, string icon, string text)
            {
                var button = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 4),
                    HeightRequest = 30,
                    BackgroundColor = Color.FromRgb(100, 180, 0)
                };
                // The command binding has no source, so it resolves against the inherited binding
                // context, the same one used for the card's other bindings.
                button.SetBinding(AddCommand.CommandProperty, commandPath);
                button.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
                // EffectColor sets the color of the AddCommand touch effect, a lighter green than
                // the button's background.
                button.SetValue(AddCommand.EffectColorProperty, Color.FromRgb(145, 180, 102));

                button.Children.Add(new CachedImage
                {
                    Source = icon,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LoadingPlaceholder = "blank"
                });

                button.Children.Add(new Label
                {
                    Text = text,
                    FontFamily = (string)FindResource("NormalFont"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    TextColor = Color.White
                });

                return button;
            }

            /// <summary>
            /// Shared by both methods for every font, style and converter lookup; the returned
            /// object is cast by the caller, so a key must map to a value of the expected type.
            /// </summary>
            private static object FindResource(string key)
            {
                // The boolean result is ignored: when the key is missing, TryGetValue sets value
                // to null, and null is then passed on to PlatformValue.
                Application.Current.Resources.TryGetValue(key, out var value);
                return PlatformValue(value);
            }
        }
    }
}
