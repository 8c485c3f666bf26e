namespace SolneLia.Models
{
    public class StaticReferenceSpectacleLensFitUncut
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
