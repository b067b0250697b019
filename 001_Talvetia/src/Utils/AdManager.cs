/*
 * Fetches a list of banner ads from a web service and hands them out one at a time in rotation.
 * GetBannerAd calls LoadBannerAds only while no list is held, then advances the shared index,
 * records an analytics view event and stores the chosen ad as the current one. The list, index and
 * current ad live on the static Instance, so every caller shares one rotation.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Plugin.GoogleAnalytics;
using TalveTia.Interfaces;

namespace TalveTia.Utils
{
    public class AdManager : IAdManager
    {
        public static AdManager Instance { get; } = new AdManager();
        public const string AD_SERVICE_URL_KEY = "AdServiceUrl";

        private List<Ad> _ads { get; set; }
        private Ad _currentBannerAd = null;
        public bool IsEmpty { get { return _currentBannerAd == null; } }
        private int _adIndex = 0;

        /// <summary>
        /// Region and province reach the request only on a call that finds no list loaded; later
        /// calls reuse the held list. After a load the index is -1, so with three ads successive
        /// calls return items 0, 1, 2, 0. A failed load leaves the list null, so the next call
        /// tries again. An empty list is kept and returns null with no new request.
        /// </summary>
        public async Task<Ad> GetBannerAd(string region = null, string province = null)
        {
            _currentBannerAd = null;
            if (_ads == null)
                await LoadBannerAds(region, province);
            if (_ads == null || _ads.Count < 1)
                return null;
            if (++_adIndex >= _ads.Count)
                _adIndex = 0;
            _currentBannerAd = _ads[_adIndex];
            GoogleAnalytics.Current.Tracker.SendEvent("Ad", "View", _currentBannerAd.Title ?? "", _currentBannerAd.Id);
            return _currentBannerAd;
        }

        private async Task LoadBannerAds(string region = null, string province = null)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // The service address can be overridden in app preferences under
                    // AD_SERVICE_URL_KEY.
                    string url = Xamarin.Essentials.Preferences.Get(AD_SERVICE_URL_KEY, "https://app.example/wp-json/wp/v2/ad-banner/valid-list");
                    // A missing region or province is sent as the literal text "null".
                    url += "?regione=" + (region ?? "null");
                    url += "&provincia=" + (province ?? "null");
                    var response = await httpClient.GetAsync(url);
                    var json = await response.Content.ReadAsStringAsync();
                    _ads = JsonConvert.DeserializeObject<List<Ad>>(json);
                }
                _currentBannerAd = _ads.Count > 0 ? _ads[0] : null;
            }
            catch
            {
                _ads = null;
                _currentBannerAd = null;
            }
            finally
            {
                // Runs on success and failure alike, so the next increment in GetBannerAd lands on
                // index 0.
                _adIndex = -1;
            }
        }
    }

    public class Ad
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("productimage")]
        public Uri Productimage { get; set; }

        [JsonProperty("tempo_di_visualizzazione")]
        public long TempoDiVisualizzazione { get; set; }

        [JsonProperty("link")]
        public Uri Link { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; } = "#000000";
    }
}
