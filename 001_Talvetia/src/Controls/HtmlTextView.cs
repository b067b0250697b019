/*
 * Label that adds a bindable HtmlLinkColor, blue by default and bound two-way; this class only
 * stores the value.
 */
using Xamarin.Forms;
namespace TalveTia.Controls
{
    public class HtmlTextView : Label
    {
        public HtmlTextView()
        {
        }

        public static BindableProperty HtmlLinkColorProperty = BindableProperty.Create(nameof(HtmlLinkColor), typeof(Color), typeof(HtmlTextView), Color.Blue, BindingMode.TwoWay);

        public Color HtmlLinkColor
        {
            get { return (Color)GetValue(HtmlLinkColorProperty); }
            set { SetValue(HtmlLinkColorProperty, value); }
        }
    }
}
