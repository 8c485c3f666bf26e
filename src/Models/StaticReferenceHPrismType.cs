namespace SolneLia.Models
{
    public class StaticReferenceHPrismType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
