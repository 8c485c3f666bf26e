namespace SolneLia.Models
{
    public class StaticReferenceSpectacleLensLabInhouse
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
