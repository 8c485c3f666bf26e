/*
 * Describes the API itself: its name, publisher, API and OT version strings, and a minimum OT
 * version.
 */
namespace SolneLia.Models
{
    public class StaticReferenceModel
    {
        public string NAME { get; set; }
        public string API_VERSION { get; set; }
        public string OT_VERSION { get; set; }
        public string MIN_OT_VERSION { get; set; }
        public string PUBLISHER { get; set; }
    }
}
