namespace SolneLia.Models
{
    /// <summary>One of the Optilink lens groups.</summary>
    public class StaticReferenceOptilinkLensGroup
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
