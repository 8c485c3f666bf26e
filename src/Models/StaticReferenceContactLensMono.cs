namespace SolneLia.Models
{
    public class StaticReferenceContactLensMono
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
