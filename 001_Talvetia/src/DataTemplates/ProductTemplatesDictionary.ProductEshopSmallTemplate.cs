/*
 * Builds, in code, the visual tree of one small product tile for an online-shop list and returns
 * it as the template's content. The root layout takes its binding context from the templated
 * parent, so every "Product.…", "Producer.…" and "ViewModel.…" path resolves against that parent's
 * context. Children are stacked by proportional bounds: an image on top, then name and distance,
 * price with a favourite toggle, and a bottom row of three command buttons. Styles, fonts and
 * converters come from FindResource, which checks the parent resource chain first and the
 * application resources second.
 */
using System.Collections.Generic;
using AiForms.Effects;
using FFImageLoading.Forms;
using TalveTia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.DataTemplates
{
    public partial class ProductTemplatesDictionary : ResourceDictionary
    {
        private sealed partial class ProductEshopSmallTemplateLoader
        {
            /// <summary>
            /// Builds a new tree on each call. Children are added in paint order, so later children
            /// sit above the tappable background.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // One converter instance turns every image string here into an ImageSource and is
                // also handed to CreateActionButton.
                var imageSourceConverter = new FFImageLoading.Forms.ImageSourceConverter();

                var cell = new AbsoluteLayout();
                // The tile inherits the templated parent's binding context, so the bindings below
                // need no source of their own.
                cell.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
                // The height comes from the extension's ProvideValue, called with no service
                // provider; the cast throws unless that value is a boxed double.
                cell.HeightRequest = (double)((IMarkupExtension)new CellHeightExtension { Text = "1" }).ProvideValue(null);
                cell.Margin = new Thickness(0);
                cell.BackgroundColor = Color.White;

                var background = new BoxView
                {
                    Color = new Color(0.9137254953384399, 0.9137254953384399, 0.929411768913269, 1.0),
                    Margin = new Thickness(0, 0, 3, 0)
                };
                // With all flags proportional, bounds (0, 0, 1, 1) stretch the background over the
                // whole tile.
                AbsoluteLayout.SetLayoutBounds(background, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);
                // Only the background carries the detail tap. Every overlapping child other than
                // the favourite icon and the action buttons is InputTransparent, so taps on them
                // reach this recognizer.
                var openDetailGesture = new TapGestureRecognizer();
                openDetailGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ViewModel.OpenDetailCommand");
                openDetailGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Product");
                background.GestureRecognizers.Add(openDetailGesture);
                cell.Children.Add(background);

                var textBackground = new BoxView
                {
                    Color = Color.White,
                    Margin = new Thickness(3, 0, 6, 3),
                    InputTransparent = true
                };
                // A proportional y of 1 aligns the bottom edges, so this white panel covers the
                // lower 46.7%, directly beneath the 53.3% image band.
                AbsoluteLayout.SetLayoutBounds(textBackground, new Rectangle(0, 1, 1, 0.467));
                AbsoluteLayout.SetLayoutFlags(textBackground, AbsoluteLayoutFlags.All);
                cell.Children.Add(textBackground);

                // DownsampleHeight makes the library decode the picture at 256 pixels high rather
                // than at full size.
                var productImage = new CachedImage
                {
                    LoadingPlaceholder = (ImageSource)imageSourceConverter.ConvertFromInvariantString("blank"),
                    Aspect = Aspect.AspectFill,
                    DownsampleHeight = 256,
                    Margin = new Thickness(3, 3, 6, 3),
                    InputTransparent = true
                };
                productImage.SetBinding(CachedImage.SourceProperty, "Product.ImageUrl");
                AbsoluteLayout.SetLayoutBounds(productImage, new Rectangle(0, 0, 1, 0.533));
                AbsoluteLayout.SetLayoutFlags(productImage, AbsoluteLayoutFlags.All);
                cell.Children.Add(productImage);

                // CascadeInputTransparent makes both labels transparent to taps as well.
                var details = new StackLayout
                {
                    InputTransparent = true,
                    CascadeInputTransparent = true,
                    Margin = new Thickness(3, 0, 6, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Padding = new Thickness(6, 6, 6, 0)
                };
                // The top edge sits at 0.615 × (1 − 0.133) ≈ 0.533, the bottom of the image, so
                // the name and distance start right below the picture.
                AbsoluteLayout.SetLayoutBounds(details, new Rectangle(0, 0.615, 1, 0.133));
                AbsoluteLayout.SetLayoutFlags(details, AbsoluteLayoutFlags.All);

                var nameLabel = new Label();
                // The name goes through the "allCap" converter. TailTruncation keeps it on one
                // line, cut with an ellipsis.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Product.Name", converter: (IValueConverter)FindResource("allCap")));
                nameLabel.VerticalOptions = LayoutOptions.Start;
                nameLabel.VerticalTextAlignment = TextAlignment.Start;
                nameLabel.Margin = new Thickness(0, -3, 0, 0);
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                nameLabel.FontSize = 14;
                // Locally set FontSize and FontFamily take precedence over any setters in
                // labelStyle.
                nameLabel.Style = (Style)FindResource("labelStyle");
                nameLabel.FontFamily = (string)FindResource("BoldFont");
                details.Children.Add(nameLabel);

                var distanceLabel = new Label
                {
                    FontSize = 18,
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };
                // Visibility follows Product.Distance through the converter registered as
                // "NaNToBool".
                distanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Product.Distance", converter: (IValueConverter)FindResource("NaNToBool")));
                distanceLabel.Style = (Style)FindResource("labelStyle");

                var distancePrefix = new Span
                {
                    Text = "Lo trovi a ",
                    FontSize = 9,
                    FontFamily = (string)FindResource("LightFont")
                };
                var distanceValue = new Span();
                // The one-decimal format shows a distance of 3.46 as 3.5 Km.
                distanceValue.SetBinding(Span.TextProperty, new Binding("Product.Distance", stringFormat: "{0:0.0} Km"));
                distanceValue.FontSize = 9;
                distanceValue.FontFamily = (string)FindResource("BoldFont");

                var distanceText = new FormattedString();
                distanceText.Spans.Add(distancePrefix);
                distanceText.Spans.Add(distanceValue);
                distanceLabel.FormattedText = distanceText;
                details.Children.Add(distanceLabel);
                cell.Children.Add(details);

                var priceLabel = new Label();
                priceLabel.SetBinding(Label.TextProperty, "Product.BasePriceLabel");
                priceLabel.LineBreakMode = LineBreakMode.TailTruncation;
                priceLabel.InputTransparent = true;
                // The top edge is 0.833 × (1 − 0.2) ≈ 0.667, so this band runs from 0.667 to 0.867
                // of the tile height, just above the button row.
                AbsoluteLayout.SetLayoutBounds(priceLabel, new Rectangle(0, 0.833, 1, 0.2));
                AbsoluteLayout.SetLayoutFlags(priceLabel, AbsoluteLayoutFlags.All);
                // The right margin of 32 keeps the price text clear of the 20-unit favourite icon
                // placed in the same band.
                priceLabel.Margin = new Thickness(9, 4, 32, 0);
                priceLabel.FontSize = 10;
                priceLabel.VerticalTextAlignment = TextAlignment.Center;
                priceLabel.VerticalOptions = LayoutOptions.Center;
                priceLabel.Style = (Style)FindResource("labelStyle");
                priceLabel.FontFamily = (string)FindResource("LightFont");
                cell.Children.Add(priceLabel);

                var favoriteImage = new CachedImage
                {
                    LoadingPlaceholder = (ImageSource)imageSourceConverter.ConvertFromInvariantString("blank"),
                    Margin = new Thickness(0, 8, 12, 8),
                    DownsampleToViewSize = true
                };
                // The favourite icon uses the same bounds as the price label and is not
                // input-transparent, so its taps go to ToggleFavoriteCommand rather than the
                // detail tap.
                AbsoluteLayout.SetLayoutBounds(favoriteImage, new Rectangle(0, 0.833, 1, 0.2));
                AbsoluteLayout.SetLayoutFlags(favoriteImage, AbsoluteLayoutFlags.All);
                // The icon's source is produced from Product.IsPreferred by the "sourceToToggle"
                // converter.
                favoriteImage.SetBinding(CachedImage.SourceProperty, new Binding("Product.IsPreferred", BindingMode.OneWay, (IValueConverter)FindResource("sourceToToggle")));
                favoriteImage.Aspect = Aspect.AspectFit;
                favoriteImage.VerticalOptions = LayoutOptions.Center;
                favoriteImage.HorizontalOptions = LayoutOptions.End;
                favoriteImage.HeightRequest = 20;
                favoriteImage.WidthRequest = 20;
                favoriteImage.SetBinding(AddCommand.CommandProperty, "ViewModel.ToggleFavoriteCommand");
                favoriteImage.SetBinding(AddCommand.CommandParameterProperty, "Product");
                favoriteImage.SetValue(AddCommand.EffectColorProperty, new Color(0.9764705896377563, 0.9764705896377563, 0.9764705896377563, 0.3333333432674408));
                cell.Children.Add(favoriteImage);

                // With width 0.333, the x values 0, 0.5 and 1 place the left edges at 0, 0.5 ×
                // 0.667 ≈ 0.333 and 0.667, so the three buttons split the bottom row into thirds.
                cell.Children.Add(CreateActionButton("ViewModel.OpenEshopCommand", "carrello", new Thickness(9, 0, 4, 9), 0, imageSourceConverter));
                cell.Children.Add(CreateActionButton("ViewModel.CallCommand", "call", new Thickness(6, 0, 7, 9), 0.5, imageSourceConverter));
                cell.Children.Add(CreateActionButton("ViewModel.OpenMapCommand", "map", new Thickness(1, 0, 12, 9), 1, imageSourceConverter));

                return cell;
            }

            /// <summary>
            /// Makes one bottom-row button. The AiForms AddCommand effect binds the command at
            /// commandPath with Producer.Id as its parameter, while the other commands here pass
            /// Product.
            /// </summary>
            private static StackLayout CreateActionButton(string commandPath, string icon, Thickness margin, double x, FFImageLoading.Forms.ImageSourceConverter imageSourceConverter)
            {
                var button = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(4, 3),
                    Margin = margin
                };
                // A proportional y of 1 with height 0.133 pins the button to the bottom edge, in
                // the band from 0.867 to 1.
                AbsoluteLayout.SetLayoutBounds(button, new Rectangle(x, 1, 0.333, 0.133));
                AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.All);
                button.SetBinding(AddCommand.CommandProperty, commandPath);
                button.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
                button.SetValue(AddCommand.EffectColorProperty, new Color(0.5686274766921997, 0.7058823704719543, 0.4000000059604645, 1.0));
                button.BackgroundColor = new Color(0.3921568691730499, 0.7058823704719543, 0.0, 1.0);

                // The icon is input-transparent so taps land on the StackLayout that carries the
                // command.
                var image = new CachedImage
                {
                    InputTransparent = true,
                    LoadingPlaceholder = (ImageSource)imageSourceConverter.ConvertFromInvariantString("blank"),
                    Source = (ImageSource)imageSourceConverter.ConvertFromInvariantString(icon),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                button.Children.Add(image);
                return button;
            }

            /// <summary>
            /// Resolves resources when the template is built, so a missing key makes
            /// LoadDataTemplate throw.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    // parentValues is searched in order and the first dictionary that holds the
                    // key wins. A VisualElement contributes its Resources, a ResourceDictionary is
                    // used directly, and any other entry yields null and is skipped.
                    foreach (object parent in parentValues)
                    {
                        ResourceDictionary resources = parent is VisualElement element ? element.Resources : parent as ResourceDictionary;
                        if (resources != null && resources.TryGetValue(key, out object value))
                            return PlatformValue(value);
                    }
                }

                // Application resources are consulted only after every parent entry misses, so a
                // key defined in both places takes the parent's value.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return PlatformValue(applicationValue);

                // The exception names the key that was looked up, so a missing style, font or
                // converter can be traced.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
