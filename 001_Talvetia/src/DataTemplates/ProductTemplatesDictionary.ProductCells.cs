/*
 * Builds list cells for products: one holds a single product view, the other two side by side.
 * Each view binds to a member of the row's binding context and gets its control template from a
 * converter, looked up in this dictionary first and then in the application's resources.
 */
namespace TalveTia.DataTemplates {
    using Xamarin.Forms;
    using TalveTia.Controls;
    
    
    public partial class ProductTemplatesDictionary : ResourceDictionary {
        
        private const string ControlTemplateConverterKey = "cnvControlTemplate";
        
        internal object LoadSingleProductCell() {
            SimpleViewCell cell = new SimpleViewCell();
            // The view's binding context becomes the row's "first" member, so the row object must
            // expose it.
            cell.View = CreateProductView("first");
            return cell;
        }
        
        internal object LoadProductPairCell() {
            Grid grid = new Grid();
            grid.ColumnSpacing = 6D;
            grid.Padding = new Thickness(6D, 4D, 3D, 4D);
            // Two equal star columns split the width evenly, and the first view stays in default
            // column 0.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1D, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1D, GridUnitType.Star) });
            
            ContentView firstView = CreateProductView("first");
            grid.Children.Add(firstView);
            
            ContentView secondView = CreateProductView("second");
            Grid.SetColumn(secondView, 1);
            grid.Children.Add(secondView);
            
            SimpleViewCell cell = new SimpleViewCell();
            cell.View = grid;
            return cell;
        }
        
        private ContentView CreateProductView(string itemPath) {
            ContentView view = new ContentView();
            view.SetBinding(BindableObject.BindingContextProperty, new Binding(itemPath));
            // The "." path passes the product itself to the converter, so each product can get its
            // own template.
            view.SetBinding(TemplatedView.ControlTemplateProperty, new Binding(".", converter: GetControlTemplateConverter()));
            return view;
        }
        
        private IValueConverter GetControlTemplateConverter() {
            object converter;
            // Local resources take precedence, and the application's resources are searched only
            // when the key is missing here and an application exists.
            if (!TryGetValue(ControlTemplateConverterKey, out converter) && Application.Current != null) {
                Application.Current.Resources.TryGetValue(ControlTemplateConverterKey, out converter);
            }
            // The result is null when neither lookup yields an IValueConverter under the key.
            return converter as IValueConverter;
        }
    }
}
