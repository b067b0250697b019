using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlResourceId("TalveTia.DataTemplates.ProductTemplatesDictionary.xaml", "DataTemplates/ProductTemplatesDictionary.xaml", typeof(__XamlGeneratedCode__.__Type6e3f8428770a41ab9a80a52425abbd27))]
namespace __XamlGeneratedCode__
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class __Type6e3f8428770a41ab9a80a52425abbd27 : ResourceDictionary
    {
        public __Type6e3f8428770a41ab9a80a52425abbd27()
        {
            InitializeComponent();
        }

        partial class f { internal object[] parentValues; internal object root; }
        partial class g { internal object[] parentValues; internal object root; }
        partial class h { internal object[] parentValues; internal object root; }
        partial class k { internal object[] parentValues; internal object root; }
        partial class ProductCardTemplate { internal object[] parentValues; internal object root; }
    }
}
