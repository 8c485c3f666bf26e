/*
 * An add-on's description with its single and multi health fund text.
 */
namespace SolneLia.Models
{
    public class SpectacleLensAddonsDescriptionsModel
    {
        public long ID { get; set; }
        public string SINGLE_HEALTH_FUND { get; set; }
        public string MULTI_HEALTH_FUND { get; set; }
        public string DESCRIPTION { get; set; }
    }
}
