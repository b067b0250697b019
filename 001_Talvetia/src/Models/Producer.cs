/*
 * Bindable model of a producer. Only IsPreferred raises change notifications; the other setters
 * notify nothing.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using TalveTia.Utils;

namespace TalveTia.Models
{
    public class Producer : BindableBase
    {
        private List<string> _categories = new List<string>();
        private bool _isPreferred;

        public string Id { get; set; }
        /// <summary>
        /// A missing or non-numeric Id gives 0.
        /// </summary>
        public long IdLong => long.TryParse(Id, out var id) ? id : 0;
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Phone and address are joined by '§'; a null part becomes empty text.
        /// </summary>
        public string MapSnippetString => Phone + "§" + Address;
        public string EShopPage { get; set; }
        public Location Position { get; set; }
        /// <summary>
        /// Null is replaced by an empty list, so Categories is never null.
        /// </summary>
        public List<string> Categories { get => _categories; set => _categories = value ?? new List<string>(); }
        public bool IsPreferred { get => _isPreferred; set => SetProperty(ref _isPreferred, value); }
        public string ImageUrl { get; set; }
        public string Description { get; set; }
        public string FacebookPage { get; set; }
        public string InstagramPage { get; set; }
    }
}
