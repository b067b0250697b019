/*
 * Provides the shared base for the product cells: an AbsoluteLayout that stores the page width,
 * calls GenerateLayout from its constructor, and exposes a bindable Product adapter and a favorite
 * command. Each subclass overrides GenerateLayout, calls the base version first, and then builds
 * its own views. Those views bind through paths that start with "Product." because their
 * BindingContext is the cell itself. GetButton builds the green icon-and-label buttons that the
 * subclasses use for their call and map actions.
 */
using System.Windows.Input;

using Xamarin.Forms;

using FFImageLoading.Forms;

using TalveTia.DataTemplates;


namespace TalveTia.Controls.ProductCells
{
	abstract class ProductCellBase : AbsoluteLayout
	{
		protected enum ActionType { Call, Map }

		/// <summary>
		/// Set in the constructor before GenerateLayout runs, so overrides can size themselves from
		/// it. Changing it later does not rebuild the layout.
		/// </summary>
		protected double PageWidth;

		protected const double BORDER_MARGIN = 3;
		protected const double BORDER_PADDING = 6;
		protected readonly Color BACKGROUND_COLOR = Color.FromHex("#F0F0F3");

		/// <summary>
		/// Two-way bindable. Child views bind through paths rooted here, such as
		/// "Product.Product.Name", because each of them sets BindingContext to the cell.
		/// </summary>
		public static readonly BindableProperty ProductProperty = BindableProperty.Create(nameof(Product), typeof(TemplateAdapter),
											typeof(ProductCellBase), null, BindingMode.TwoWay, null, OnProductChanged);

		public static readonly BindableProperty FavoriteCommandProperty = BindableProperty.Create(nameof(FavoriteCommand), typeof(ICommand),
											typeof(ProductCellBase), null, BindingMode.TwoWay);


		public TemplateAdapter Product
		{
			get => (TemplateAdapter)GetValue(ProductProperty);
			set => SetValue(ProductProperty, value);
		}
		
		public ICommand FavoriteCommand
		{
			get => (ICommand)GetValue(FavoriteCommandProperty);
			set => SetValue(FavoriteCommandProperty, value);
		}

		protected static void OnProductChanged(BindableObject bindable, object oldValue, object newValue)
		{
		}
		
		public ProductCellBase(double PageWidth)
		{
			// This must be assigned before GenerateLayout, which runs before any subclass
			// constructor body and reads PageWidth.
			this.PageWidth = PageWidth;
			
			GenerateLayout();
		}
		
		protected virtual void GenerateLayout()
		{
			// Clearing first lets GenerateLayout run again without duplicating children.
			Children.Clear();
			
			// Gives a horizontal margin of 6 and a vertical margin of 4.5 (6 × 0.75).
			Margin = new Thickness(BORDER_PADDING, BORDER_PADDING * 0.75);
			BackgroundColor = BACKGROUND_COLOR;
		}

		/// <summary>
		/// commandBinding and parameterBinding are binding paths resolved against this cell,
		/// because the stack's BindingContext is the cell. The AddCommand effect attaches the
		/// command to the whole stack and gives it a darker green effect color.
		/// </summary>
		protected View GetButton(string image, string text, double textSize, string commandBinding, string parameterBinding)
		{
			StackLayout stack = new StackLayout()
			{
				BackgroundColor = Color.FromHex("#6BC000"),
				Spacing = 2,
				Padding = 2,
				BindingContext = this,
				Orientation = StackOrientation.Horizontal
			};

			CachedImage img = new CachedImage()
			{
				Aspect = Aspect.AspectFit,
				Source = image,
			};

			stack.Children.Add(img);

			Label label = new Label()
			{
				Text = text,
				TextColor = Color.White,
				FontSize = textSize,
				FontFamily = App.Current.Resources["NormalFont"] as OnPlatform<string>,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
			};

			stack.Children.Add(label);

			stack.SetBinding(AiForms.Effects.AddCommand.CommandProperty, commandBinding);
			stack.SetBinding(AiForms.Effects.AddCommand.CommandParameterProperty, parameterBinding);
			AiForms.Effects.AddCommand.SetEffectColor(stack, Color.FromHex("#427600"));

			return stack;
		}
	}
}
