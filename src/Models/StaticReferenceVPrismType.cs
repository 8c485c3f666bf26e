namespace SolneLia.Models
{
    public class StaticReferenceVPrismType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
