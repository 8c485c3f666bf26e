namespace SolneLia.Models
{
    /// <summary>Whether a spectacle lens is a stock or a ground lens.</summary>
    public class StaticReferenceSpectacleLensStockGrind
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
