using TalveTia.DataTemplates;

namespace TalveTia.Controls
{
    // one list row: one full-width card (first), or one or two half-width cards
    public class MultiProductRow
    {
        public TemplateAdapter first { get; set; }
        public TemplateAdapter second { get; set; }
    }
}
