/*
 * Builds a stacked product cell whose height equals the page width. The product image takes the
 * top 56%, and a white panel below holds the name and a horizontal row of call and map buttons.
 * Every binding goes through the cell's Product property. Tapping the image invokes the view
 * model's detail command with the product, and both buttons pass the producer's Id.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace TalveTia.Controls.ProductCells
{
	class ProductCellQuadruple : ProductCellBase
	{
		public ProductCellQuadruple(double PageWidth) : base(PageWidth)
		{
		}

		protected override void GenerateLayout()
		{
			base.GenerateLayout();

			// Height equals PageWidth, so a page width of 180 gives a cell 180 high.
			HeightRequest = PageWidth;

			CachedImage image = new CachedImage() { BackgroundColor = Color.White, DownsampleHeight = 256, Aspect = Aspect.AspectFill, Margin = BORDER_MARGIN, BindingContext = this };
			image.SetBinding(CachedImage.SourceProperty, "Product.Product.ImageUrl");
			image.SetBinding(AiForms.Effects.AddCommand.CommandProperty, "Product.ViewModel.OpenDetailCommand");
			image.SetBinding(AiForms.Effects.AddCommand.CommandParameterProperty, "Product.Product");
			AiForms.Effects.AddCommand.SetEffectColor(image, Color.LightGreen);
			// Proportional box: full width, top 56% of the height.
			Children.Add(image, new Rectangle(0, 0, 1, 0.56), AbsoluteLayoutFlags.All);

			StackLayout stack = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical,
				Padding = 4,
				Margin = new Thickness(BORDER_MARGIN, 0, BORDER_MARGIN, BORDER_MARGIN),
				Spacing = 0,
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

			StackLayout buttonLayout = new StackLayout()
			{
				Padding = 0,
				Spacing = 4,
				Orientation = StackOrientation.Horizontal,
				BindingContext = this
			};

			View callButton = GetButton("call", "Chiama", 9, "Product.ViewModel.CallCommand", "Product.Producer.Id");
			callButton.HeightRequest = 16;
			// Both buttons use FillAndExpand in one horizontal row, so each takes about half the
			// panel width minus the spacing of 4.
			callButton.HorizontalOptions = LayoutOptions.FillAndExpand;

			View mapButton = GetButton("map", "Naviga", 9, "Product.ViewModel.OpenMapCommand", "Product.Producer.Id");
			mapButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			mapButton.HeightRequest = 16;

			buttonLayout.Children.Add(callButton);
			buttonLayout.Children.Add(mapButton);

			stack.Children.Add(buttonLayout);

			// A proportional y of 1 with a height of 0.44 pins the panel to the bottom, directly
			// under the image's 0.56.
			Children.Add(stack, new Rectangle(0, 1, 1, 0.44), AbsoluteLayoutFlags.All);
		}
	}
}
