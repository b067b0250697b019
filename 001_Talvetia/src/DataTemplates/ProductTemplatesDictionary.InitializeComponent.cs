/*
 * Registers six product control templates and two list cell templates, then hands them to a
 * converter and a selector.
 */
namespace TalveTia.DataTemplates {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using TalveTia.Converters;
    
    
    public partial class ProductTemplatesDictionary : global::Xamarin.Forms.ResourceDictionary {
        
        /// <summary>
        /// Loaders are assigned rather than run, so each template builds its views only on use.
        /// </summary>
        private void InitializeComponent() {
            ControlTemplate productBigTemplate = new ControlTemplate();
            ((IDataTemplate)productBigTemplate).LoadTemplate = new ProductBigTemplateLoader {
                parentValues = new object[] { productBigTemplate, this },
                root = this,
            }.LoadDataTemplate;
            this.Add("productBigTemplate", productBigTemplate);

            ControlTemplate productMediumTemplate = new ControlTemplate();
            ((IDataTemplate)productMediumTemplate).LoadTemplate = new ProductMediumTemplateLoader {
                parentValues = new object[] { productMediumTemplate, this },
                root = this,
            }.LoadDataTemplate;
            this.Add("productMediumTemplate", productMediumTemplate);

            ControlTemplate productSmallTemplate = new ControlTemplate();
            ((IDataTemplate)productSmallTemplate).LoadTemplate = new ProductSmallTemplateLoader {
                parentValues = new object[] { productSmallTemplate, this },
                root = this,
            }.LoadDataTemplate;
            this.Add("productSmallTemplate", productSmallTemplate);

            ControlTemplate productEshopBigTemplate = new ControlTemplate();
            ((IDataTemplate)productEshopBigTemplate).LoadTemplate = LoadProductEshopBigTemplate;
            this.Add("productEshopBigTemplate", productEshopBigTemplate);

            ControlTemplate productEshopMediumTemplate = new ControlTemplate();
            ((IDataTemplate)productEshopMediumTemplate).LoadTemplate = new ProductEshopMediumTemplateLoader {
                parentValues = new object[] { productEshopMediumTemplate, this },
                root = this,
            }.LoadDataTemplate;
            this.Add("productEshopMediumTemplate", productEshopMediumTemplate);

            ControlTemplate productEshopSmallTemplate = new ControlTemplate();
            ((IDataTemplate)productEshopSmallTemplate).LoadTemplate = new ProductEshopSmallTemplateLoader {
                parentValues = new object[] { productEshopSmallTemplate, this },
                root = this,
            }.LoadDataTemplate;
            this.Add("productEshopSmallTemplate", productEshopSmallTemplate);

            ControlTemplateConverter controlTemplateConverter = new ControlTemplateConverter();
            controlTemplateConverter.ProductBigTemplate = productBigTemplate;
            controlTemplateConverter.ProductMediumTemplate = productMediumTemplate;
            controlTemplateConverter.ProductSmallTemplate = productSmallTemplate;
            controlTemplateConverter.ProductEshopBigTemplate = productEshopBigTemplate;
            controlTemplateConverter.ProductEshopMediumTemplate = productEshopMediumTemplate;
            controlTemplateConverter.ProductEshopSmallTemplate = productEshopSmallTemplate;
            this.Add("cnvControlTemplate", controlTemplateConverter);

            DataTemplate singleCell = new DataTemplate();
            ((IDataTemplate)singleCell).LoadTemplate = LoadSingleProductCell;
            this.Add("singleCell", singleCell);

            DataTemplate doubleCell = new DataTemplate();
            ((IDataTemplate)doubleCell).LoadTemplate = LoadProductPairCell;
            this.Add("doubleCell", doubleCell);

            ProductTemplateSelector productTemplateSelector = new ProductTemplateSelector();
            productTemplateSelector.SingleViewCell = singleCell;
            productTemplateSelector.DoubleViewCell = doubleCell;
            this.Add("productTemplateSelector", productTemplateSelector);
        }
    }
}
