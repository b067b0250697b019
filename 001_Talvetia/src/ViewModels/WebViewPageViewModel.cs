/*
 * Shows a web page whose address, and optionally its title, arrives as the xamlParam navigation
 * parameter.
 */
using System.Linq;
using TalveTia.Interfaces;
using Prism.Navigation;

namespace TalveTia.ViewModels
{
    public class WebViewPageViewModel : ViewModelBase
    {
        private string _url;
        private string _title;

        public string Url { get => _url; set => SetProperty(ref _url, value); }
        /// <summary>
        /// Declared with new, so it has its own field. The base SetTitle, driven by location
        /// changes, writes the inherited Title and not this one.
        /// </summary>
        public new string Title { get => _title; set => SetProperty(ref _title, value); }

        public WebViewPageViewModel(IGeolocationManager geolocationManager, IAdManager adManager, INavigationService navigationService) : base(geolocationManager, navigationService, adManager)
        {
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            if (parameters.TryGetValue("xamlParam", out object value))
            {
                if (value is string url)
                {
                    // "Caption§address" sets Title to Caption and Url to address, and any text
                    // after a second § is ignored. Without §, the whole string becomes Url.
                    if (url.Contains('§'))
                    {
                        string[] split = url.Split('§');
                        Title = split[0];
                        url = split[1];
                    }
                    Url = url;
                }
            }
        }
    }
}
