/*
 * Builds, in code, the view tree for one large product card: a grey AbsoluteLayout whose children
 * are placed by proportional bounds. The top half holds the product photo with a discount flag
 * over it; the bottom half holds name and distance text, the base and discounted prices with a
 * favourite toggle, and a row of three tappable buttons. The card takes its binding context from
 * its templated parent, so every "Product", "Producer" and "ViewModel" path below resolves against
 * that one object. Fonts, styles and converters come through FindStaticResource. Children are
 * added in paint order, so later ones draw over earlier ones.
 */
using System;
using AiForms.Effects;
using FFImageLoading.Forms;
using TalveTia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.DataTemplates {
    public partial class ProductTemplatesDictionary : global::Xamarin.Forms.ResourceDictionary {

        /// <summary>
        /// Returns a new tree on every call, so no view is shared between cards; the resource
        /// lookups also run on every call, so their keys must already be present by then.
        /// </summary>
        private object LoadProductEshopBigTemplate()
        {
            var card = new AbsoluteLayout();
            // Without this binding the card would keep whatever context it inherits, and the
            // relative paths on its children would resolve against that instead.
            card.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
            // The height is whatever CellHeightExtension yields for "2", cast to double;
            // ProvideValue is given no service provider here.
            card.HeightRequest = (double)((IMarkupExtension)new CellHeightExtension { Text = "2" }).ProvideValue(null);
            card.BackgroundColor = Color.FromHex("#E9E9ED");
            card.Margin = new Thickness(6, 4);
            card.Padding = new Thickness(3);

            var openDetail = new TapGestureRecognizer();
            // A tap anywhere on the card sends the bound Product to the view model's detail
            // command.
            openDetail.SetBinding(TapGestureRecognizer.CommandProperty, "ViewModel.OpenDetailCommand");
            openDetail.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Product");
            card.GestureRecognizers.Add(openDetail);

            // The photo is decoded at a height of 256 pixels rather than at full size, and its
            // 3-unit bottom margin leaves a gap above the white lower half.
            var productImage = new CachedImage
            {
                LoadingPlaceholder = "blank",
                Aspect = Aspect.AspectFill,
                DownsampleHeight = 256,
                Margin = new Thickness(0, 0, 0, 3)
            };
            productImage.SetBinding(CachedImage.SourceProperty, "Product.ImageUrl");
            // With all flags proportional this fills the full width and the top half: on a
            // 300-high card, y is 0 and the height is 150.
            AbsoluteLayout.SetLayoutBounds(productImage, new Rectangle(0, 0, 1, 0.5));
            AbsoluteLayout.SetLayoutFlags(productImage, AbsoluteLayoutFlags.All);
            card.Children.Add(productImage);

            var discountFlag = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                LoadingPlaceholder = "blank",
                Source = "flag",
                Margin = new Thickness(-3, 0, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                DownsampleToViewSize = true,
                HeightRequest = 35
            };
            // Only the width is proportional: the flag sits 8 units from the top, is 35 units tall
            // and is half the card wide, and its -3 left margin pulls it out over the card's
            // 3-unit padding.
            AbsoluteLayout.SetLayoutBounds(discountFlag, new Rectangle(0, 8, 0.5, 35));
            AbsoluteLayout.SetLayoutFlags(discountFlag, AbsoluteLayoutFlags.WidthProportional);
            card.Children.Add(discountFlag);

            var discountStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 35,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 1),
                Spacing = 0
            };
            // The stack has the same bounds as the flag and is added after it, so the discount
            // text draws on top of the flag image.
            AbsoluteLayout.SetLayoutBounds(discountStack, new Rectangle(0, 8, 0.5, 35));
            AbsoluteLayout.SetLayoutFlags(discountStack, AbsoluteLayoutFlags.WidthProportional);

            var discountLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                WidthRequest = 44,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 22,
                TextColor = Color.White,
                FontFamily = (string)FindStaticResource("BoldFont")
            };
            // A Discount of 30 shows as "-30"; the fixed 44-unit width with end alignment keeps
            // the digits against the "%" label that follows.
            discountLabel.SetBinding(Label.TextProperty, new Binding("Product.Discount", stringFormat: "-{0:G}"));
            discountStack.Children.Add(discountLabel);

            var percentLabel = new Label
            {
                Text = "%",
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.White,
                Margin = new Thickness(0, 3, 0, 0),
                FontFamily = (string)FindStaticResource("NormalFont")
            };
            discountStack.Children.Add(percentLabel);
            card.Children.Add(discountStack);

            var bottomBox = new BoxView { Color = Color.White };
            // A y of 1 with a height of 0.5 aligns the box to the bottom edge, so it covers
            // exactly the half the photo leaves free.
            AbsoluteLayout.SetLayoutBounds(bottomBox, new Rectangle(0, 1, 1, 0.5));
            AbsoluteLayout.SetLayoutFlags(bottomBox, AbsoluteLayoutFlags.All);
            card.Children.Add(bottomBox);

            var infoStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(6, 6, 6, 0)
            };
            // y = (H - 0.143H) × 0.583 ≈ 0.5H, so on a 300-high card this block is about 43 units
            // tall and starts near 150, where the white box begins.
            AbsoluteLayout.SetLayoutBounds(infoStack, new Rectangle(0, 0.583, 1, 0.143));
            AbsoluteLayout.SetLayoutFlags(infoStack, AbsoluteLayoutFlags.All);

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 22,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)FindStaticResource("labelStyle"),
                FontFamily = (string)FindStaticResource("BoldFont")
            };
            // The name passes through the "allCap" converter, and tail truncation cuts long names
            // with an ellipsis instead of growing the block.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Product.Name", converter: (IValueConverter)FindStaticResource("allCap")));
            infoStack.Children.Add(nameLabel);

            var distanceLabel = new Label
            {
                FontSize = 18,
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Style = (Style)FindStaticResource("labelStyle")
            };
            // The visibility of the whole distance line comes from Product.Distance through the
            // "NaNToBool" converter, apart from the span that shows the value.
            distanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Product.Distance", converter: (IValueConverter)FindStaticResource("NaNToBool")));
            var distanceText = new FormattedString();
            var distancePrefix = new Span
            {
                Text = "Lo trovi a ",
                FontFamily = (string)FindStaticResource("LightFont")
            };
            distanceText.Spans.Add(distancePrefix);
            var distanceValue = new Span
            {
                FontSize = 18,
                FontFamily = (string)FindStaticResource("BoldFont")
            };
            // "{0:0.0} Km" rounds to one decimal, so 3.46 gives "3.5 Km", using the current
            // culture's decimal separator.
            distanceValue.SetBinding(Span.TextProperty, new Binding("Product.Distance", stringFormat: "{0:0.0} Km"));
            distanceText.Spans.Add(distanceValue);
            distanceLabel.FormattedText = distanceText;
            infoStack.Children.Add(distanceLabel);
            card.Children.Add(infoStack);

            var basePriceLabel = new Label
            {
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("labelStyle"),
                FontFamily = (string)FindStaticResource("LightFont"),
                Margin = new Thickness(6, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            basePriceLabel.SetBinding(Label.TextProperty, "Product.BasePriceLabel");
            // The price row is 0.214H tall at y = (1 - 0.214) × 0.818 × H ≈ 0.643H, so it ends
            // near 0.857H, where the button row starts; this label takes the left 40%.
            AbsoluteLayout.SetLayoutBounds(basePriceLabel, new Rectangle(0, 0.818, 0.4, 0.214));
            AbsoluteLayout.SetLayoutFlags(basePriceLabel, AbsoluteLayoutFlags.All);
            card.Children.Add(basePriceLabel);

            var discountedPriceLabel = new Label
            {
                FontSize = 24,
                TextColor = Color.FromHex("#EA5B0C"),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = (string)FindStaticResource("BoldFont"),
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(6, 0, 39, 0)
            };
            discountedPriceLabel.SetBinding(Label.TextProperty, "Product.DiscountedPriceLabel");
            // An x of 1 with a width of 0.6 places the label at 0.4W, so it takes the right 60%;
            // its 39-unit right margin keeps text clear of the favourite icon drawn over its right
            // end.
            AbsoluteLayout.SetLayoutBounds(discountedPriceLabel, new Rectangle(1, 0.818, 0.6, 0.214));
            AbsoluteLayout.SetLayoutFlags(discountedPriceLabel, AbsoluteLayoutFlags.All);
            card.Children.Add(discountedPriceLabel);

            var favoriteImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.End,
                LoadingPlaceholder = "blank",
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = new Thickness(0, 0, 9, 0)
            };
            // The icon source comes from Product.IsPreferred through "sourceToToggle" and flows
            // one way only, so the icon follows changes to the product and never writes back to
            // it.
            favoriteImage.SetBinding(CachedImage.SourceProperty, new Binding("Product.IsPreferred", BindingMode.OneWay, (IValueConverter)FindStaticResource("sourceToToggle")));
            // The AiForms AddCommand effect makes the image tappable and sends the Product to the
            // toggle command; the ARGB colour below has alpha 0x55, so the effect is
            // semi-transparent.
            favoriteImage.SetBinding(AddCommand.CommandProperty, "ViewModel.ToggleFavoriteCommand");
            favoriteImage.SetBinding(AddCommand.CommandParameterProperty, "Product");
            favoriteImage.SetValue(AddCommand.EffectColorProperty, Color.FromHex("#55F9F9F9"));
            // The width of 39 stays absolute because WidthProportional is not in the flags, so the
            // 30-unit icon plus its 9-unit right margin fills exactly the space the discounted
            // price label reserves.
            AbsoluteLayout.SetLayoutBounds(favoriteImage, new Rectangle(1, 0.818, 39, 0.214));
            AbsoluteLayout.SetLayoutFlags(favoriteImage, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
            card.Children.Add(favoriteImage);

            var buyButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(6, 5),
                Margin = new Thickness(6, 0, 0, 6),
                HeightRequest = 38,
                BackgroundColor = Color.FromHex("#64B400")
            };
            // The three buttons share the bottom 14.3% of the card; x values of 0, 0.5 and 1 with
            // widths of 0.4, 0.2 and 0.4 place them from 0 to 0.4W, from 0.4W to 0.6W and from
            // 0.6W to W.
            AbsoluteLayout.SetLayoutBounds(buyButton, new Rectangle(0, 1, 0.4, 0.143));
            AbsoluteLayout.SetLayoutFlags(buyButton, AbsoluteLayoutFlags.All);
            buyButton.SetBinding(AddCommand.CommandProperty, "ViewModel.OpenEshopCommand");
            // All three buttons send Producer.Id to their commands, while the card and the
            // favourite icon send Product.
            buyButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
            buyButton.SetValue(AddCommand.EffectColorProperty, Color.FromHex("#91B466"));
            buyButton.Children.Add(new CachedImage
            {
                Source = "carrello",
                VerticalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "blank"
            });
            buyButton.Children.Add(new Label
            {
                Text = "Compra",
                FontFamily = (string)FindStaticResource("NormalFont"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextColor = Color.White
            });
            card.Children.Add(buyButton);

            var callButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(6, 5),
                Margin = new Thickness(6, 0, 6, 6),
                HeightRequest = 38,
                BackgroundColor = Color.FromHex("#64B400")
            };
            // With a width of 0.2 the middle button has room only for its icon, so it carries no
            // label.
            AbsoluteLayout.SetLayoutBounds(callButton, new Rectangle(0.5, 1, 0.2, 0.143));
            AbsoluteLayout.SetLayoutFlags(callButton, AbsoluteLayoutFlags.All);
            callButton.SetBinding(AddCommand.CommandProperty, "ViewModel.CallCommand");
            callButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
            callButton.SetValue(AddCommand.EffectColorProperty, Color.FromHex("#91B466"));
            callButton.Children.Add(new CachedImage
            {
                Source = "call",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "blank"
            });
            card.Children.Add(callButton);

            var mapButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(6, 5),
                Margin = new Thickness(0, 0, 6, 6),
                HeightRequest = 38,
                BackgroundColor = Color.FromHex("#64B400")
            };
            // The mirror of the buy button: its 6-unit margin is on the right instead of the left,
            // so the row keeps equal gaps at both card edges.
            AbsoluteLayout.SetLayoutBounds(mapButton, new Rectangle(1, 1, 0.4, 0.143));
            AbsoluteLayout.SetLayoutFlags(mapButton, AbsoluteLayoutFlags.All);
            mapButton.SetBinding(AddCommand.CommandProperty, "ViewModel.OpenMapCommand");
            mapButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
            mapButton.SetValue(AddCommand.EffectColorProperty, Color.FromHex("#91B466"));
            mapButton.Children.Add(new CachedImage
            {
                Source = "map",
                VerticalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "blank"
            });
            mapButton.Children.Add(new Label
            {
                Text = "Naviga",
                FontFamily = (string)FindStaticResource("NormalFont"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextColor = Color.White
            });
            card.Children.Add(mapButton);

            return card;
        }

        /// <summary>
        /// Returns null when neither this dictionary nor the current application holds the key, or
        /// when there is no current application. A null result leaves a font, style or converter
        /// unset, because casting null does not throw; a stored value of another type makes the
        /// caller's cast throw.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // A key found in this dictionary wins over an application resource with the same key.
            if (TryGetValue(key, out var value))
                return PlatformValue(value);
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return PlatformValue(value);
            return null;
        }

        // As StaticResource does, a resource kept as OnPlatform<string> gives the running platform's value.
        private static object PlatformValue(object value) => value is OnPlatform<string> platformValue ? (string)platformValue : value;
    }
}
