/*
 * Holds a resolved position as coordinates plus address fields; the geolocation code fills only
 * coordinates, city, province and region.
 */
namespace TalveTia.Utils
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string Province { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Shows only the coordinates and leaves out the address fields.
        /// </summary>
        public override string ToString()
        {
            return $"{Latitude}, {Longitude}";
        }
    }
}
