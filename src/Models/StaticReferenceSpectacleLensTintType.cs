namespace SolneLia.Models
{
    /// <summary>One of the types of spectacle lens tints.</summary>
    public class StaticReferenceSpectacleLensTintType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
