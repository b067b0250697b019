/*
 * Holds a Xamarin.Forms resource dictionary whose content is defined in the XAML file that the
 * assembly attribute links to this type, and the XamlCompilation attribute compiles that markup at
 * build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlResourceId("TalveTia.DataTemplates.ProductTemplatesDictionary.xaml", "DataTemplates/ProductTemplatesDictionary.xaml", typeof(TalveTia.DataTemplates.ProductTemplatesDictionary))]
namespace TalveTia.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductTemplatesDictionary : ResourceDictionary
    {
        public ProductTemplatesDictionary()
        {
            // InitializeComponent loads the entries from the linked XAML; this constructor adds
            // nothing else, so without this call the dictionary stays empty.
            InitializeComponent();
        }

        partial class ProductBigTemplateLoader { internal object[] parentValues; internal object root; }
        partial class ProductMediumTemplateLoader { internal object[] parentValues; internal object root; }
        partial class ProductSmallTemplateLoader { internal object[] parentValues; internal object root; }
        partial class ProductEshopSmallTemplateLoader { internal object[] parentValues; internal object root; }
        partial class ProductEshopMediumTemplateLoader { internal object[] parentValues; internal object root; }
    }
}
