/*
 * Loads product, producer, event and category lists from JSON resources embedded in the assembly
 * and deserializes them with Newtonsoft.Json. Products, producers and categories are kept in
 * fields and reused when a caller passes cached. The preferred flags of products and producers are
 * restored from semicolon-separated ID lists in Preferences, and SaveFavourites writes them back.
 * The single-item lookups read the cached lists by default and load them on first use.
 * SaveFavourites iterates both cached lists, so products and producers must have been loaded
 * first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TalveTia.Interfaces;
using TalveTia.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace TalveTia.Utils
{
    /// <summary>
    /// Provide access to mock data.
    /// </summary>
    public class FileManager : IDataManager
    {
        /// <summary>
        /// Preferences keys whose values are ID lists joined with semicolons.
        /// </summary>
        private const string C_PREFERRED_PRODUCTS = "preferredProducts";
        private const string C_PREFERRED_PRODUCERS = "preferredProducers";

        private List<Product> _products;
        private List<Producer> _producers;
        private List<string> _categories;
        public event System.Action ProductsListChanged;
        public event System.Action ProducersListChanged;

        public async Task<List<Product>> GetProducts(bool cached = false)
        {
            // The cache is used only when asked for and already filled; otherwise the resource is
            // re-read and the list replaced, which drops in-memory IsPreferred changes not yet
            // saved.
            if (cached && _products != null)
            {
                return _products;
            }

            var assembly = typeof(FileManager).Assembly;
            var stream = assembly.GetManifestResourceStream("TalveTia.Test.Products.json");
            var input = string.Empty;
            using (var reader = new StreamReader(stream))
            {
                input = await reader.ReadToEndAsync();
            }

            _products = JsonConvert.DeserializeObject<List<Product>>(input);

            if (Preferences.ContainsKey(C_PREFERRED_PRODUCTS))
            {
                // A stored value such as "p1;p3;" splits into "p1", "p3" and a trailing empty
                // entry left by SaveFavourites.
                var ids = Preferences.Get(C_PREFERRED_PRODUCTS, "").Split(';');
                foreach (var product in _products)
                {
                    if (ids.Contains(product.Id))
                    {
                        product.IsPreferred = true;
                    }
                }
            }

            return _products;
        }

        public async Task<List<Producer>> GetProducers(bool cached = false)
        {
            if (cached && _producers != null)
            {
                return _producers;
            }

            var assembly = typeof(FileManager).Assembly;
            var stream = assembly.GetManifestResourceStream("TalveTia.Test.Producers.json");
            var input = string.Empty;
            using (var reader = new StreamReader(stream))
            {
                input = await reader.ReadToEndAsync();
            }

            _producers = JsonConvert.DeserializeObject<List<Producer>>(input);

            if (Preferences.ContainsKey(C_PREFERRED_PRODUCERS))
            {
                var ids = Preferences.Get(C_PREFERRED_PRODUCERS, "").Split(';');
                foreach (var producer in _producers)
                {
                    if (ids.Contains(producer.Id))
                    {
                        producer.IsPreferred = true;
                    }
                }
            }

            return _producers;
        }

        /// <summary>
        /// Events are not cached, so the resource is read and parsed again on every call.
        /// </summary>
        public async Task<List<Event>> GetEvents()
        {
            var assembly = typeof(FileManager).Assembly;
            var stream = assembly.GetManifestResourceStream("TalveTia.Test.Events.json");
            var input = string.Empty;
            using (var reader = new StreamReader(stream))
            {
                input = await reader.ReadToEndAsync();
            }

            return JsonConvert.DeserializeObject<List<Event>>(input);
        }

        public async Task<List<string>> GetCategories(bool cached = false)
        {
            if (cached && _categories != null)
            {
                return _categories;
            }

            var assembly = typeof(FileManager).Assembly;
            var stream = assembly.GetManifestResourceStream("TalveTia.Test.Categories.json");
            var input = string.Empty;
            using (var reader = new StreamReader(stream))
            {
                input = await reader.ReadToEndAsync();
            }

            _categories = JsonConvert.DeserializeObject<List<string>>(input);

            return _categories;
        }

        /// <summary>
        /// Defaults to cached lists, so repeated lookups avoid re-reading the resource; Find
        /// returns null when no ID matches.
        /// </summary>
        public async Task<Product> GetProduct(string id, bool cached = true)
        {
            return (await GetProducts(cached)).Find(product => product.Id == id);
        }

        public async Task<Producer> GetProducer(string id, bool cached = true)
        {
            return (await GetProducers(cached)).Find(producer => producer.Id == id);
        }

        /// <summary>
        /// Requires GetProducts and GetProducers to have run, since it iterates the fields they
        /// fill.
        /// </summary>
        public void SaveFavourites()
        {
            var ids = string.Empty;
            foreach (var product in _products)
            {
                if (product.IsPreferred)
                {
                    // IDs are appended with a trailing semicolon, e.g. "p1;p3;", the format the
                    // loaders split.
                    ids += product.Id + ';';
                }
            }

            var producerIds = string.Empty;
            foreach (var producer in _producers)
            {
                if (producer.IsPreferred)
                {
                    producerIds += producer.Id + ';';
                }
            }

            // Both keys are always written, with an empty string when nothing is preferred, so
            // ContainsKey is then true but no real ID matches.
            Preferences.Set(C_PREFERRED_PRODUCTS, ids);
            Preferences.Set(C_PREFERRED_PRODUCERS, producerIds);
        }
    }
}
