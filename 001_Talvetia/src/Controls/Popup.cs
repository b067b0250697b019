/*
 * Frame whose PopupContent property is another name for its Content.
 */
using Xamarin.Forms;

namespace TalveTia.Controls
{
    public class Popup : Frame
    {
        public View PopupContent
        {
            get => Content;
            set => Content = value;
        }
    }
}
