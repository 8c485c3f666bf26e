namespace SolneLia.Models
{
    public class StaticReferenceSpectacleLensOrderType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
