/*
 * Pairs a product with its producer and view model; ProductsListView groups these into rows.
 */
using TalveTia.Models;
using TalveTia.ViewModels;

namespace TalveTia.DataTemplates
{
    public class TemplateAdapter
    {
        public Product Product { get; set; }
        public Producer Producer { get; set; }
        public ProductsViewerViewModel ViewModel { get; set; }
    }
}
