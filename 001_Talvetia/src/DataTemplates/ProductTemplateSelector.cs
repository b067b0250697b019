using TalveTia.Controls;
using Xamarin.Forms;

namespace TalveTia.DataTemplates
{
    public class ProductTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SingleViewCell { get; set; }
        public DataTemplate DoubleViewCell { get; set; }

        // a discounted product fills its row alone (medium or big card), the others go two by two (small cards)
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return (item as MultiProductRow)?.first?.Product.HasDiscount == true ? SingleViewCell : DoubleViewCell;
        }
    }
}
