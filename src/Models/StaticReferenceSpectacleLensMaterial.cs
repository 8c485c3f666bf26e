namespace SolneLia.Models
{
    /// <summary>One of the materials of spectacle lenses.</summary>
    public class StaticReferenceSpectacleLensMaterial
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
