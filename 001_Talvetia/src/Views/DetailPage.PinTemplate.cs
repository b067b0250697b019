/*
 * Builds the map pin template, binding each pin's position, icon, address and label to its item,
 * with converters looked up by key in page resources, then application resources.
 */
using TalveTia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace TalveTia.Views
{
    public partial class DetailPage : BaseContentPage
    {
        private DataTemplate CreatePinTemplate()
        {
            return new DataTemplate(() =>
            {
                var pin = new Pin();
                pin.SetBinding(Pin.PositionProperty, new Binding("Position", converter: FindConverter("locationToPosition")));
                // Path "." hands the whole item to the converter, so the icon can depend on any of
                // its properties.
                pin.SetBinding(Pin.IconProperty, new Binding(".", converter: FindConverter("pinIcon")));
                pin.SetBinding(Pin.AddressProperty, "MapSnippetString");
                pin.SetBinding(Pin.LabelProperty, "Name");
                return pin;
            });
        }

        private IValueConverter FindConverter(string key)
        {
            // A page resource of another type returns null without checking application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue as IValueConverter;

            return null;
        }
    }
}
