namespace SolneLia.Models
{
    public class SPECLENSADDON
    {
        public long ID { get; set; }
        public string SINGLE_HEALTH_FUND { get; set; }
        public string MULTI_HEALTH_FUND { get; set; }
    }
}
