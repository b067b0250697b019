/*
 * Builds a side-by-side product cell whose height is the page width divided by 1.8. The product
 * image fills the left 56%, and a white column with the name and the call and map buttons fills
 * the right 44%. A flag graphic and a discount label overlay the image's top-left corner; both are
 * input-transparent, so taps pass through to the image. Bindings resolve through the cell's
 * Product property: the image invokes the view model's detail command with the product, and the
 * buttons invoke its call and map commands.
 */
using Xamarin.Forms;

using FFImageLoading.Forms;


namespace TalveTia.Controls.ProductCells
{
	class ProductCellDouble : ProductCellBase
	{
		public ProductCellDouble(double PageWidth) : base(PageWidth)
		{
		}

		protected override void GenerateLayout()
		{
			base.GenerateLayout();

			// For example, a page width of 360 gives a cell 200 high.
			HeightRequest = PageWidth / 1.8;

			CachedImage image = new CachedImage() { BackgroundColor = Color.White, DownsampleHeight = 256, Aspect = Aspect.AspectFill, Margin = BORDER_MARGIN, BindingContext = this };
			image.SetBinding(CachedImage.SourceProperty, "Product.Product.ImageUrl");
			image.SetBinding(AiForms.Effects.AddCommand.CommandProperty, "Product.ViewModel.OpenDetailCommand");
			image.SetBinding(AiForms.Effects.AddCommand.CommandParameterProperty, "Product.Product");
			AiForms.Effects.AddCommand.SetEffectColor(image, Color.LightGreen);
			// With AbsoluteLayoutFlags.All every value is proportional: x 0, y 0, 56% of the width
			// and the full height.
			Children.Add(image, new Rectangle(0, 0, 0.56, 1), AbsoluteLayoutFlags.All);

			CachedImage flag = new CachedImage() { InputTransparent = true, Aspect = Aspect.AspectFit, Source = "flag", Margin = new Thickness(-BORDER_PADDING, 0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand };
			// Only the width is proportional here, at half the cell; y 8 and height 35 are
			// absolute. The negative left margin shifts the flag left by BORDER_PADDING.
			Children.Add(flag, new Rectangle(0, 8, 0.5, 35), AbsoluteLayoutFlags.WidthProportional);

			Label discountLabel = new Label()
			{
				InputTransparent = true,
				Margin = new Thickness(0, -BORDER_PADDING, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = 25,
				TextColor = Color.White,
				FontFamily = App.Current.Resources["BoldFont"] as OnPlatform<string>,
				BindingContext = this
			};
			// The format "-{0:G}" turns a discount of 20 into "-20"; the "%" comes from the
			// separate, smaller label.
			discountLabel.SetBinding(Label.TextProperty, "Product.Product.Discount", stringFormat: "-{0:G}");

			Label percentLabel = new Label()
			{
				InputTransparent = true,
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = 14,
				Text = "%",
				TextColor = Color.White,
				FontFamily = App.Current.Resources["NormalFont"] as OnPlatform<string>
			};

			StackLayout PercentLayout = new StackLayout()
			{
				InputTransparent = true,
				CascadeInputTransparent = true,
				Padding = new Thickness(5, 1),
				Spacing = BORDER_PADDING / 2,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					discountLabel,
					percentLabel
				}
			};

			// The absolute y of 13 and height of 25 put this block inside the flag's span from 8
			// to 43, so the discount text sits over the flag.
			Children.Add(PercentLayout, new Rectangle(0, 13, 0.5, 25), AbsoluteLayoutFlags.WidthProportional);

			StackLayout stack = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical,
				Padding = 4,
				Margin = new Thickness(0, BORDER_MARGIN, BORDER_MARGIN, BORDER_MARGIN),
				Spacing = 4,
				BindingContext = this
			};

			Label name = new Label()
			{
				FontFamily = App.Current.Resources["BoldFont"] as OnPlatform<string>,
				TextColor = Color.Black,
				FontSize = 14,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.Start,
				BindingContext = this
			};

			name.SetBinding(Label.TextProperty, "Product.Product.Name");

			stack.Children.Add(name);

			// Both buttons pass the producer's Id as their parameter, not the product.
			View callButton = GetButton("call", "Chiama", 9, "Product.ViewModel.CallCommand", "Product.Producer.Id");
			callButton.HeightRequest = 28;
			callButton.HorizontalOptions = LayoutOptions.FillAndExpand;

			View mapButton = GetButton("map", "Naviga", 9, "Product.ViewModel.OpenMapCommand", "Product.Producer.Id");
			mapButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			mapButton.HeightRequest = 28;


			stack.Children.Add(callButton);
			stack.Children.Add(mapButton);

			// A proportional x of 1 places the box at 1 × (cell width − box width), so this 44%
			// column is right-aligned beside the image.
			Children.Add(stack, new Rectangle(1, 0, 0.44, 1), AbsoluteLayoutFlags.All);
		}
	}
}
