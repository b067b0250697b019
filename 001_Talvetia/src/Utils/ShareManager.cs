/*
 * Shares a producer as a contact card. It builds a version 3 vCard from the producer's name and
 * categories, serializes it, writes it to a file in the cache directory and passes that file to
 * the system share sheet.
 */
using System.IO;
using System.Threading.Tasks;
using TalveTia.Models;
using MixERP.Net.VCards;
using MixERP.Net.VCards.Serializer;
using MixERP.Net.VCards.Types;
using Xamarin.Essentials;

namespace TalveTia.Utils
{
    static class ShareManager
    {
        private static readonly string c_basePath = FileSystem.CacheDirectory;
        
        /// <summary>
        /// Create VCard for producers and start sharing process using system dialog.
        /// </summary>
        public static async Task ShareProducer(Producer producer)
        {
            var vCard = new VCard
            {
                Version = VCardVersion.V3,
                FormattedName = producer.Name,
                Classification = ClassificationType.PUBLIC,
                Categories = producer.Categories.ToArray()
            };

            var vcfData = VCardSerializer.Serialize(vCard);
            // The file name is keyed by producer ID, so sharing the same producer again overwrites
            // its earlier file.
            var path = SaveTemporarily("producer_" + producer.Id + ".vcf", vcfData);

            await Share.RequestAsync(new ShareFileRequest
            {
                Title = producer.Name,
                File = new ShareFile(path)
            });
        }
        
        private static string SaveTemporarily(string fileName, string data)
        {
            var file = Path.Combine(c_basePath, fileName);
            File.WriteAllText(file, data);
            return file;
        }
    }
}
