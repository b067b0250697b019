/*
 * ViewCell subclass that adds nothing of its own.
 */
using Xamarin.Forms;

namespace TalveTia.Controls
{
    public class SimpleViewCell : ViewCell
    {
    }
}
