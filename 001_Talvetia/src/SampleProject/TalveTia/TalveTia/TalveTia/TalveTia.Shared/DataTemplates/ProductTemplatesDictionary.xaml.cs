using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.DataTemplates.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductTemplatesDictionary : ResourceDictionary
    {
        public ProductTemplatesDictionary()
        {
            InitializeComponent();
        }
    }
}
