namespace SolneLia.Models
{
    /// <summary>One of the operations on a sub-record of a request.</summary>
    public class StaticReferenceResourceOperation
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
