/*
 * Ad source: an emptiness flag and a banner fetch, optionally narrowed by region and province.
 */
using System.Threading.Tasks;
using TalveTia.Utils;

namespace TalveTia.Interfaces
{
    public interface IAdManager
    {
        bool IsEmpty { get; }
        Task<Ad> GetBannerAd(string region = null, string province = null);
    }
}
