/*
 * Supplies fixed content for an about page: a title and an HTML-formatted description with FAQ
 * entries, set once in the constructor.
 */
using TalveTia.Interfaces;
using Prism.Navigation;

namespace TalveTia.ViewModels
{
    public class ProjectPageViewModel : ViewModelBase
    {
        private string _mainText;
        public string MainText { get => _mainText; set => SetProperty(ref _mainText, value); }

        /// <summary>
        /// The ad manager goes to the base, so a banner ad is fetched whenever the page is
        /// navigated to.
        /// </summary>
        public ProjectPageViewModel(IGeolocationManager geolocationManager, INavigationService navigationService, IAdManager adManager) : base(geolocationManager, navigationService, adManager)
        {
            Title = "CHI SIAMO";
            // Markup with paragraph, bold and heading tags, which take effect only if the view
            // renders this text as HTML. The leading and trailing line breaks and indentation are
            // part of the string.
            MainText =
            @"
                        <p>Con Mangia Locale potrai fare <b>la spesa direttamente nelle aziende agricole.</b></p>
                        <p>Mangia Locale ti mostra <b>i prodotti di tutte le aziende agricole intorno a te</b> che fanno vendita diretta; elencandoti tutto ciò che coltivano, allevano e confezionano con le loro mani.</p>
                        <p>Non perdere le <b>OFFERTE</b> che ogni settimana le aziende agricole fanno per Te.</p>
                        <p>Saprai sempre dove trovare i prodotti della tua regione.</p>
                        <h2>FAQ:</h2>
                        <p>Dove posso comprare carne di qualità e frutta appena raccolta? Lo trovi su Mangia Locale!</p>
                        <p>Quanto dista la prima azienda agricola che vende frutta e verdura  intorno a me?  Mangia Locale ti dice esattamente a che distanza si trova e ti porterà direttamente li!</p>
                        <p>Comprare da una azienda agricola è più costoso? Nella maggior parte dei casi i prodotti acquistati direttamente dal produttore sono molto più convenienti.</p>
                        ";
        }
    }
}
