/*
 * Builds, in code, the view tree for a small product card used as a data template, and returns its
 * root. The root takes its binding context from the templated parent, so every relative binding
 * path below (Product, ViewModel, Producer) resolves against that object. Children sit in an
 * AbsoluteLayout with proportional bounds and stack vertically as image, text, price row and two
 * buttons. Fonts, styles and converters come from FindStaticResource, so a missing key throws
 * while the template is being loaded.
 */
using System.Collections.Generic;
using AiForms.Effects;
using FFImageLoading.Forms;
using TalveTia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.DataTemplates {

	public partial class ProductTemplatesDictionary : global::Xamarin.Forms.ResourceDictionary {
		private sealed partial class ProductSmallTemplateLoader
		{
			/// <summary>
			/// Each call creates a fresh set of views, so no state is shared between cards.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var layout = new AbsoluteLayout();
				// Without this, the card would inherit whatever context the template host passes
				// down, rather than the templated parent's context.
				layout.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
				// The height comes from the markup extension, called directly with a null service
				// provider, so it must not depend on one.
				layout.HeightRequest = (double)((IMarkupExtension)new CellHeightExtension { Text = "1" }).ProvideValue(null);
				layout.Margin = new Thickness(0d);
				layout.Padding = new Thickness(0d);
				layout.BackgroundColor = Color.White;

				var background = new BoxView();
				background.Color = Color.FromRgb(233, 233, 237);
				background.Margin = new Thickness(0d, 0d, 3d, 0d);
				// Bounds 0,0,1,1 with all-proportional flags make the background fill the card. It
				// is the only tap target for opening details.
				AbsoluteLayout.SetLayoutBounds(background, new Rectangle(0d, 0d, 1d, 1d));
				AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);
				var openDetailTap = new TapGestureRecognizer();
				openDetailTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViewModel.OpenDetailCommand");
				openDetailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Product");
				// The image, panel, text and price are input-transparent so that taps pass through
				// them to this recognizer. The favorite icon and the two buttons are not, so they
				// keep their own taps.
				background.GestureRecognizers.Add(openDetailTap);
				layout.Children.Add(background);

				var bottomPanel = new BoxView();
				bottomPanel.Color = Color.White;
				// With proportional Y of 1, the panel is bottom-aligned, and its 0.467 height
				// meets the image's 0.533 exactly: 0.533 + 0.467 = 1.
				AbsoluteLayout.SetLayoutBounds(bottomPanel, new Rectangle(0d, 1d, 1d, 0.467));
				AbsoluteLayout.SetLayoutFlags(bottomPanel, AbsoluteLayoutFlags.All);
				bottomPanel.Margin = new Thickness(3d, 0d, 6d, 3d);
				bottomPanel.InputTransparent = true;
				layout.Children.Add(bottomPanel);

				var productImage = new CachedImage();
				productImage.LoadingPlaceholder = "blank";
				productImage.SetBinding(CachedImage.SourceProperty, "Product.ImageUrl");
				productImage.Aspect = Aspect.AspectFill;
				// Decoding at a fixed height of 256 bounds memory, whatever the source size;
				// AspectFill then crops it to the slot.
				productImage.DownsampleHeight = 256d;
				AbsoluteLayout.SetLayoutBounds(productImage, new Rectangle(0d, 0d, 1d, 0.533));
				productImage.Margin = new Thickness(3d, 3d, 6d, 3d);
				AbsoluteLayout.SetLayoutFlags(productImage, AbsoluteLayoutFlags.All);
				productImage.InputTransparent = true;
				layout.Children.Add(productImage);

				var infoStack = new StackLayout();
				// A proportional Y places the top at y·(1−h). Here 0.615 × (1 − 0.133) ≈ 0.533, so
				// the text starts right where the image ends and runs to about 0.666.
				AbsoluteLayout.SetLayoutBounds(infoStack, new Rectangle(0d, 0.615, 1d, 0.133));
				AbsoluteLayout.SetLayoutFlags(infoStack, AbsoluteLayoutFlags.All);
				infoStack.InputTransparent = true;
				// Cascading makes the labels inside transparent to taps too, not just the stack.
				infoStack.CascadeInputTransparent = true;
				infoStack.Margin = new Thickness(3d, 0d, 6d, 0d);
				infoStack.VerticalOptions = LayoutOptions.FillAndExpand;
				infoStack.Spacing = 0d;
				infoStack.Padding = new Thickness(6d, 6d, 6d, 0d);

				var nameLabel = new Label();
				nameLabel.SetBinding(Label.TextProperty, new Binding("Product.Name", converter: (IValueConverter)FindStaticResource("allCap")));
				nameLabel.VerticalOptions = LayoutOptions.Start;
				nameLabel.VerticalTextAlignment = TextAlignment.Start;
				// The −3 top margin pulls the name up into the stack's 6-unit top padding, leaving
				// about 3 units of visible gap.
				nameLabel.Margin = new Thickness(0d, -3d, 0d, 0d);
				nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
				nameLabel.FontSize = 14d;
				nameLabel.Style = (Style)FindStaticResource("labelStyle");
				nameLabel.FontFamily = (string)FindStaticResource("BoldFont");
				infoStack.Children.Add(nameLabel);

				var distanceLabel = new Label();
				distanceLabel.FontSize = 18d;
				distanceLabel.Margin = new Thickness(0d, 0d, 0d, 0d);
				distanceLabel.VerticalOptions = LayoutOptions.Start;
				distanceLabel.VerticalTextAlignment = TextAlignment.Start;
				// Visibility is driven by the same Distance value that the second span formats,
				// through a converter looked up by key.
				distanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Product.Distance", converter: (IValueConverter)FindStaticResource("NaNToBool")));
				distanceLabel.Style = (Style)FindStaticResource("labelStyle");
				var distanceText = new FormattedString();
				var distancePrefix = new Span();
				distancePrefix.Text = "Lo trovi a ";
				distancePrefix.FontSize = 9d;
				distancePrefix.FontFamily = (string)FindStaticResource("LightFont");
				distanceText.Spans.Add(distancePrefix);
				var distanceValue = new Span();
				// The format gives one decimal place. For example, a distance of 3.456 renders as
				// "3.5 Km", with the separator following the current culture.
				distanceValue.SetBinding(Span.TextProperty, new Binding("Product.Distance", stringFormat: "{0:0.0} Km"));
				distanceValue.FontSize = 9d;
				distanceValue.FontFamily = (string)FindStaticResource("BoldFont");
				distanceText.Spans.Add(distanceValue);
				distanceLabel.FormattedText = distanceText;
				infoStack.Children.Add(distanceLabel);
				layout.Children.Add(infoStack);

				var priceLabel = new Label();
				priceLabel.SetBinding(Label.TextProperty, "Product.BasePriceLabel");
				priceLabel.LineBreakMode = LineBreakMode.TailTruncation;
				priceLabel.InputTransparent = true;
				// 0.833 × (1 − 0.2) ≈ 0.666, so this row begins where the text stack ends and
				// spans to about 0.866.
				AbsoluteLayout.SetLayoutBounds(priceLabel, new Rectangle(0d, 0.833, 1d, 0.2));
				AbsoluteLayout.SetLayoutFlags(priceLabel, AbsoluteLayoutFlags.All);
				// The 32-unit right margin equals the favorite icon's 20-unit width plus its
				// 12-unit right margin, keeping text clear of the icon that shares this row.
				priceLabel.Margin = new Thickness(9d, 4d, 32d, 0d);
				priceLabel.FontSize = 10d;
				priceLabel.VerticalTextAlignment = TextAlignment.Center;
				priceLabel.VerticalOptions = LayoutOptions.Center;
				priceLabel.Style = (Style)FindStaticResource("labelStyle");
				priceLabel.FontFamily = (string)FindStaticResource("LightFont");
				layout.Children.Add(priceLabel);

				var favoriteImage = new CachedImage();
				favoriteImage.LoadingPlaceholder = "blank";
				// The icon uses the same bounds as the price label and overlaps that row.
				AbsoluteLayout.SetLayoutBounds(favoriteImage, new Rectangle(0d, 0.833, 1d, 0.2));
				AbsoluteLayout.SetLayoutFlags(favoriteImage, AbsoluteLayoutFlags.All);
				favoriteImage.Margin = new Thickness(0d, 8d, 12d, 8d);
				favoriteImage.DownsampleToViewSize = true;
				// The image source is derived from the IsPreferred flag by a converter, so
				// toggling the flag swaps the icon.
				favoriteImage.SetBinding(CachedImage.SourceProperty, new Binding("Product.IsPreferred", BindingMode.OneWay, (IValueConverter)FindStaticResource("sourceToToggle")));
				favoriteImage.Aspect = Aspect.AspectFit;
				favoriteImage.VerticalOptions = LayoutOptions.Center;
				favoriteImage.HorizontalOptions = LayoutOptions.End;
				favoriteImage.HeightRequest = 20d;
				favoriteImage.WidthRequest = 20d;
				// AddCommand attaches command and ripple-color properties to a plain view. Here
				// the tap sends the Product to the view model's favorite command.
				favoriteImage.SetBinding(AddCommand.CommandProperty, "ViewModel.ToggleFavoriteCommand");
				favoriteImage.SetBinding(AddCommand.CommandParameterProperty, "Product");
				favoriteImage.SetValue(AddCommand.EffectColorProperty, Color.FromRgba(249, 249, 249, 85));
				layout.Children.Add(favoriteImage);

				var callButton = new StackLayout();
				callButton.Orientation = StackOrientation.Horizontal;
				callButton.Padding = new Thickness(4d, 3d);
				callButton.Margin = new Thickness(9d, 0d, 6d, 9d);
				// Proportional X of 0 and width 0.5 take the left half. Y of 1 with height 0.133
				// pins the button to the bottom, covering about 0.867 to 1.
				AbsoluteLayout.SetLayoutBounds(callButton, new Rectangle(0d, 1d, 0.5, 0.133));
				AbsoluteLayout.SetLayoutFlags(callButton, AbsoluteLayoutFlags.All);
				callButton.SetBinding(AddCommand.CommandProperty, "ViewModel.CallCommand");
				// Both buttons pass Producer.Id, not the Product, as their parameter.
				callButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
				callButton.SetValue(AddCommand.EffectColorProperty, Color.FromRgb(145, 180, 102));
				callButton.BackgroundColor = Color.FromRgb(100, 180, 0);

				var callIcon = new CachedImage();
				callIcon.InputTransparent = true;
				callIcon.LoadingPlaceholder = "blank";
				callIcon.Source = "call";
				callIcon.VerticalOptions = LayoutOptions.FillAndExpand;
				callButton.Children.Add(callIcon);

				var callLabel = new Label();
				callLabel.Text = "Chiama";
				callLabel.InputTransparent = true;
				callLabel.FontFamily = (string)FindStaticResource("NormalFont");
				callLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
				callLabel.HorizontalTextAlignment = TextAlignment.Center;
				callLabel.VerticalTextAlignment = TextAlignment.Center;
				callLabel.FontSize = 9d;
				callLabel.TextColor = Color.White;
				callButton.Children.Add(callLabel);
				layout.Children.Add(callButton);

				var mapButton = new StackLayout();
				mapButton.Orientation = StackOrientation.Horizontal;
				mapButton.Padding = new Thickness(4d, 3d);
				mapButton.Margin = new Thickness(3d, 0d, 12d, 9d);
				// X of 1 with width 0.5 gives 1 × (1 − 0.5) = 0.5, so this button takes the right
				// half beside the call button.
				AbsoluteLayout.SetLayoutBounds(mapButton, new Rectangle(1d, 1d, 0.5, 0.133));
				AbsoluteLayout.SetLayoutFlags(mapButton, AbsoluteLayoutFlags.All);
				mapButton.SetBinding(AddCommand.CommandProperty, "ViewModel.OpenMapCommand");
				mapButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
				mapButton.SetValue(AddCommand.EffectColorProperty, Color.FromRgb(145, 180, 102));
				mapButton.BackgroundColor = Color.FromRgb(100, 180, 0);

				var mapIcon = new CachedImage();
				mapIcon.InputTransparent = true;
				mapIcon.LoadingPlaceholder = "blank";
				mapIcon.Source = "map";
				mapIcon.VerticalOptions = LayoutOptions.FillAndExpand;
				mapButton.Children.Add(mapIcon);

				var mapLabel = new Label();
				mapLabel.Text = "Naviga";
				mapLabel.InputTransparent = true;
				mapLabel.FontFamily = (string)FindStaticResource("NormalFont");
				mapLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
				mapLabel.HorizontalTextAlignment = TextAlignment.Center;
				mapLabel.VerticalTextAlignment = TextAlignment.Center;
				mapLabel.FontSize = 9d;
				mapLabel.TextColor = Color.White;
				mapButton.Children.Add(mapLabel);
				layout.Children.Add(mapButton);

				return layout;
			}

			/// <summary>
			/// Search order is each entry of parentValues in sequence, then the application's
			/// resources. The first match wins, and its value passes through PlatformValue before
			/// being returned.
			/// </summary>
			private object FindStaticResource(string key)
			{
				foreach (var parent in parentValues)
				{
					var resources = parent as ResourceDictionary;
					// A provider's Resources is read only when IsResourcesCreated is true, so the
					// lookup does not force a dictionary into existence on providers that have
					// none.
					if (resources == null && parent is IResourcesProvider provider && provider.IsResourcesCreated)
						resources = provider.Resources;
					if (resources != null && resources.TryGetValue(key, out var value))
						return PlatformValue(value);
				}
				// Application.Current is checked for null before its resources are used as the
				// fallback.
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return PlatformValue(appValue);
				// When no dictionary holds the key, the failure surfaces as an exception during
				// template loading rather than as a null setting.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
