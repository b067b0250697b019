/*
 * Builds the page's view tree in code, overlaying a product-detail scroll view and a products list
 * whose visibility follows SelectedTab, with a tab bar on top.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AiForms.Effects;
using FFImageLoading.Forms;
using TalveTia.Controls;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.Views
{
	public partial class DetailPage : global::TalveTia.Controls.BaseContentPage
	{
		private DetailPage page;
		private CachedImage productHeaderImage;
		private ProductsListView list;

		/// <summary>
		/// Resources must be loaded first, because the local FindResource searches the page's
		/// dictionary, then the application's, and throws KeyNotFoundException for missing keys.
		/// </summary>
		private void InitializeComponent()
		{
			Resources = new ResourceDictionary();
			Resources.SetAndLoadSource(new Uri(@"..\DataTemplates\ProductTemplatesDictionary.xaml", UriKind.RelativeOrAbsolute), "DataTemplates/ProductTemplatesDictionary.xaml", typeof(DetailPage).GetTypeInfo().Assembly, new XmlLineInfo(15, 29));

			page = this;
			if (StyleId == null)
			{
				StyleId = "page";
			}
			SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);

			var blankItem = new ToolbarItem { IconImageSource = "blankToolbar", StyleId = "blank" };
			blankItem.SetBinding(MenuItem.CommandProperty, "BlankCommand");
			ToolbarItems.Add(blankItem);

			var secondBlankItem = new ToolbarItem { IconImageSource = "blankToolbar", StyleId = "blank" };
			secondBlankItem.SetBinding(MenuItem.CommandProperty, "BlankCommand");
			ToolbarItems.Add(secondBlankItem);

			var root = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Product detail tab
			var scroll = new ScrollView { Padding = new Thickness(10, 65, 10, 15) };
			AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
			scroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedTab", converter: (IValueConverter)FindResource("stringComparer"), converterParameter: "0"));

			var content = new StackLayout
			{
				BackgroundColor = Color.FromRgb(233, 233, 237),
				Padding = new Thickness(3),
				Spacing = 0,
				VerticalOptions = LayoutOptions.Start
			};

			var card = new Grid { BackgroundColor = Color.White, RowSpacing = 3 };
			card.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			card.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			productHeaderImage = new CachedImage();
			if (productHeaderImage.StyleId == null)
			{
				productHeaderImage.StyleId = "productHeaderImage";
			}
			productHeaderImage.SetBinding(VisualElement.HeightRequestProperty, new Binding("Width", BindingMode.OneWay, (IValueConverter)FindResource("multiply"), "0.6", source: productHeaderImage));
			productHeaderImage.SetBinding(CachedImage.SourceProperty, "Product.ImageUrl");
			productHeaderImage.Aspect = Aspect.AspectFill;
			card.Children.Add(productHeaderImage);

			var discountFlag = new CachedImage
			{
				Aspect = Aspect.AspectFit,
				Source = "flag",
				Margin = new Thickness(-3, 8, 0, 0),
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HeightRequest = 50
			};
			discountFlag.SetBinding(VisualElement.IsVisibleProperty, "Product.HasDiscount");
			card.Children.Add(discountFlag);

			var discountBadge = new StackLayout
			{
				Margin = new Thickness(0, 10, 0, 0),
				HeightRequest = 50,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(8, 1),
				Spacing = 0
			};
			discountBadge.SetBinding(VisualElement.IsVisibleProperty, "Product.HasDiscount");

			var discountLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Start,
				FontSize = 30,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontFamily = (string)FindResource("BoldFont")
			};
			discountLabel.SetBinding(Label.TextProperty, new Binding("Product.Discount", stringFormat: "-{0:G}"));
			discountBadge.Children.Add(discountLabel);

			var percentLabel = new Label
			{
				Text = "%",
				VerticalTextAlignment = TextAlignment.Start,
				TextColor = Color.White,
				Margin = new Thickness(0, 10, 0, 0),
				FontFamily = (string)FindResource("NormalFont")
			};
			discountBadge.Children.Add(percentLabel);
			card.Children.Add(discountBadge);

			var infoGrid = new Grid
			{
				BackgroundColor = Color.White,
				RowSpacing = 0,
				ColumnSpacing = 6,
				Padding = new Thickness(5)
			};
			Grid.SetRow(infoGrid, 1);
			infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			// Name, distance and favourite toggle
			var titleRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Padding = new Thickness(0)
			};
			Grid.SetColumnSpan(titleRow, 3);

			var titleStack = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			var nameLabel = new Label
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontSize = 22,
				Style = (Style)FindResource("labelStyle"),
				FontFamily = (string)FindResource("BoldFont")
			};
			nameLabel.SetBinding(Label.TextProperty, new Binding("Product.Name", converter: (IValueConverter)FindResource("allCap")));
			titleStack.Children.Add(nameLabel);

			var distanceLabel = new Label
			{
				FontSize = 18,
				Margin = new Thickness(0, -3, 0, 0),
				VerticalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Start,
				Style = (Style)FindResource("labelStyle")
			};
			distanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Product.Distance", converter: (IValueConverter)FindResource("NaNToBool")));

			var distanceText = new FormattedString();
			var distancePrefix = new Span
			{
				Text = "Lo trovi a ",
				FontFamily = (string)FindResource("LightFont")
			};
			distanceText.Spans.Add(distancePrefix);

			var distanceValue = new Span
			{
				FontSize = 18,
				FontFamily = (string)FindResource("BoldFont")
			};
			distanceValue.SetBinding(Span.TextProperty, new Binding("Product.Distance", stringFormat: "{0:0.0} Km"));
			distanceText.Spans.Add(distanceValue);

			distanceLabel.FormattedText = distanceText;
			titleStack.Children.Add(distanceLabel);
			titleRow.Children.Add(titleStack);

			var favoriteImage = new CachedImage
			{
				LoadingPlaceholder = "blank",
				DownsampleToViewSize = true,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 36,
				HeightRequest = 36
			};
			favoriteImage.SetBinding(CachedImage.SourceProperty, new Binding("Product.IsPreferred", BindingMode.OneWay, (IValueConverter)FindResource("sourceToToggle")));
			favoriteImage.SetBinding(AddCommand.CommandProperty, "ToggleFavoriteCommand");
			favoriteImage.SetBinding(AddCommand.CommandParameterProperty, "Product");
			favoriteImage.SetValue(AddCommand.EffectColorProperty, Color.FromRgba(249, 249, 249, 85));
			titleRow.Children.Add(favoriteImage);
			infoGrid.Children.Add(titleRow);

			// Prices
			var priceRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(priceRow, 1);
			Grid.SetColumnSpan(priceRow, 3);

			var basePriceLabel = new Label
			{
				FontSize = 20,
				VerticalTextAlignment = TextAlignment.Center,
				Style = (Style)FindResource("labelStyle"),
				FontFamily = (string)FindResource("LightFont")
			};
			basePriceLabel.SetBinding(Label.TextProperty, "Product.BasePriceLabel");
			priceRow.Children.Add(basePriceLabel);

			var discountedPriceLabel = new Label
			{
				FontSize = 26,
				TextColor = Color.FromRgb(234, 91, 12),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				FontFamily = (string)FindResource("BoldFont")
			};
			discountedPriceLabel.SetBinding(Label.TextProperty, "Product.DiscountedPriceLabel");
			priceRow.Children.Add(discountedPriceLabel);
			infoGrid.Children.Add(priceRow);

			// Call button, shown when the producer has no online shop
			var callButton = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(6, 5)
			};
			Grid.SetRow(callButton, 2);
			callButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Producer.EShopPage", converter: (IValueConverter)FindResource("NullToBool"), converterParameter: "n"));
			callButton.SetBinding(AddCommand.CommandProperty, "CallCommand");
			callButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
			callButton.SetValue(AddCommand.EffectColorProperty, Color.FromRgb(145, 180, 102));
			callButton.BackgroundColor = Color.FromRgb(100, 180, 0);

			var callImage = new CachedImage
			{
				Source = "call",
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 34,
				LoadingPlaceholder = "blank"
			};
			callButton.Children.Add(callImage);

			var callLabel = new Label
			{
				Text = "Chiama",
				FontFamily = (string)FindResource("NormalFont"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 17,
				TextColor = Color.White
			};
			callButton.Children.Add(callLabel);
			infoGrid.Children.Add(callButton);

			// Online shop button
			var shopButton = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(6, 5)
			};
			Grid.SetRow(shopButton, 2);
			shopButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Producer.EShopPage", converter: (IValueConverter)FindResource("NullToBool")));
			shopButton.SetBinding(AddCommand.CommandProperty, "OpenEshopCommand");
			shopButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
			shopButton.SetValue(AddCommand.EffectColorProperty, Color.FromRgb(145, 180, 102));
			shopButton.BackgroundColor = Color.FromRgb(100, 180, 0);

			var shopImage = new CachedImage
			{
				Source = "carrello",
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 34,
				LoadingPlaceholder = "blank"
			};
			shopButton.Children.Add(shopImage);

			var shopLabel = new Label
			{
				Text = "Compra",
				FontFamily = (string)FindResource("NormalFont"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 17,
				TextColor = Color.White
			};
			shopButton.Children.Add(shopLabel);
			infoGrid.Children.Add(shopButton);

			// Compact call button beside the shop button
			var smallCallButton = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(6, 5)
			};
			Grid.SetRow(smallCallButton, 2);
			Grid.SetColumn(smallCallButton, 1);
			smallCallButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Producer.EShopPage", converter: (IValueConverter)FindResource("NullToBool")));
			smallCallButton.WidthRequest = 60;
			smallCallButton.SetBinding(AddCommand.CommandProperty, "CallCommand");
			smallCallButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
			smallCallButton.SetValue(AddCommand.EffectColorProperty, Color.FromRgb(145, 180, 102));
			smallCallButton.BackgroundColor = Color.FromRgb(100, 180, 0);

			var smallCallImage = new CachedImage
			{
				Source = "call",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 34,
				LoadingPlaceholder = "blank"
			};
			smallCallButton.Children.Add(smallCallImage);
			infoGrid.Children.Add(smallCallButton);

			// Navigation button
			var mapButton = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(6, 5)
			};
			Grid.SetRow(mapButton, 2);
			Grid.SetColumn(mapButton, 2);
			mapButton.SetBinding(AddCommand.CommandProperty, "OpenMapCommand");
			mapButton.SetBinding(AddCommand.CommandParameterProperty, "Producer.Id");
			mapButton.SetValue(AddCommand.EffectColorProperty, Color.FromRgb(145, 180, 102));
			mapButton.BackgroundColor = Color.FromRgb(100, 180, 0);

			var mapImage = new CachedImage
			{
				Source = "map",
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 34,
				LoadingPlaceholder = "blank"
			};
			mapButton.Children.Add(mapImage);

			var mapLabel = new Label
			{
				Text = "Naviga",
				FontFamily = (string)FindResource("NormalFont"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 17,
				TextColor = Color.White
			};
			mapButton.Children.Add(mapLabel);
			infoGrid.Children.Add(mapButton);

			card.Children.Add(infoGrid);
			content.Children.Add(card);

			// Description
			var descriptionView = new ContentView
			{
				Padding = new Thickness(5, 22, 5, 0),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};

			var description = new HtmlTextView
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(HtmlTextView)),
				FontFamily = (string)FindResource("LightFont"),
				TextColor = Color.Black
			};
			description.SetBinding(Label.TextProperty, "Product.Description");
			descriptionView.Content = description;
			content.Children.Add(descriptionView);

			scroll.Content = content;
			root.Children.Add(scroll);

			// Products list tab
			list = new ProductsListView();
			if (list.StyleId == null)
			{
				list.StyleId = "list";
			}
			AbsoluteLayout.SetLayoutBounds(list, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(list, AbsoluteLayoutFlags.All);
			list.Margin = new Thickness(5, 50, 5, 0);
			list.SetBinding(ProductsListView.ProductsListProperty, "ShownProducts");
			list.ItemTemplate = (DataTemplate)FindResource("productTemplateSelector");
			list.SetBinding(ListView.HeaderProperty, new Binding("."));
			list.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedTab", converter: (IValueConverter)FindResource("stringComparer"), converterParameter: "1"));
			list.HeaderTemplate = new DataTemplate(() =>
			{
				// the producer card: Views/DetailPageProducerCard.xaml
				using (var reader = new System.IO.StreamReader(typeof(DetailPage).Assembly.GetManifestResourceStream("Views/DetailPageProducerCard.xaml")))
				{
					var producerCard = new ContentView().LoadFromXaml(reader.ReadToEnd());
					producerCard.FindByName<CustomMap>("producerMap").ItemTemplate = CreatePinTemplate();
					return producerCard;
				}
			});
			root.Children.Add(list);

			// Tab selector
			var tabsBar = new StackLayout { BackgroundColor = Color.White };
			AbsoluteLayout.SetLayoutBounds(tabsBar, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(tabsBar, AbsoluteLayoutFlags.WidthProportional);

			var tabSelector = new TabbedSelectorView
			{
				TabHeight = 50,
				Margin = new Thickness(30, 0),
				HorizontalOptions = LayoutOptions.Center
			};
			tabSelector.SetBinding(TabbedSelectorView.TabsProperty, "Tabs");
			tabSelector.SetBinding(TabbedSelectorView.SelectedTabProperty, "SelectedTab");
			tabsBar.Children.Add(tabSelector);
			root.Children.Add(tabsBar);

			PageContent = root;

			object FindResource(string key)
			{
				if (Resources.TryGetValue(key, out var value))
				{
					return value is OnPlatform<string> platformValue ? (string)platformValue : value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				{
					return value is OnPlatform<string> platformValue ? (string)platformValue : value;
				}
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
