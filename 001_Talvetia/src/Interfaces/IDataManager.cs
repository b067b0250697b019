/*
 * Data access for products, producers, events and categories. List getters skip the cache by
 * default, single-item getters use it, and events take no flag. It also saves favourites and
 * raises a product-list change event.
 */
using TalveTia.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TalveTia.Interfaces
{
    public interface IDataManager
    {
        Task<List<Product>> GetProducts(bool cached = false);
        Task<List<Producer>> GetProducers(bool cached = false);
        Task<List<Event>> GetEvents();
        Task<List<string>> GetCategories(bool cached = false);
        Task<Product> GetProduct(string id, bool cached = true);
        Task<Producer> GetProducer(string id, bool cached = true);
        void SaveFavourites();
        event Action ProductsListChanged;
    }
}
