namespace SolneLia.Models
{
    public class StaticReferenceSpectacleLensTintType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
