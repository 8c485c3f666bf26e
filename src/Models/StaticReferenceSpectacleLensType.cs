namespace SolneLia.Models
{
    /// <summary>One of the types of spectacle lenses.</summary>
    public class StaticReferenceSpectacleLensType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
