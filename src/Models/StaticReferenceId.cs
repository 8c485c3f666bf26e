namespace SolneLia.Models
{
    /// <summary>An entry of a reference list keyed by a numeric id.</summary>
    public class StaticReferenceId
    {
        public long ID { get; set; }
        public string NAME { get; set; }
    }
}
