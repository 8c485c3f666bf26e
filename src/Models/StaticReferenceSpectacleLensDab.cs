namespace SolneLia.Models
{
    public class StaticReferenceSpectacleLensDab
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
