namespace SolneLia.Models
{
    /// <summary>An entry of a reference list keyed by a string code.</summary>
    public class StaticReferenceCode
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
