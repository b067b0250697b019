/*
 * Plain data record for an event, with its start and end dates kept as unparsed strings.
 */
namespace TalveTia.Models
{
    public class Event
    {
        public string ImageUrl { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DateString { get; set; }
        public string EndDateString { get; set; }
        public string Link { get; set; }
    }
}
