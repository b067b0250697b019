/*
 * A StackLayout control whose children are defined in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterMenu : StackLayout
    {
        public MasterMenu()
        {
            // Builds the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
