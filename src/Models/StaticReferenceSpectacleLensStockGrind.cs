namespace SolneLia.Models
{
    public class StaticReferenceSpectacleLensStockGrind
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
