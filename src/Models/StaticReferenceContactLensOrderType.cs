namespace SolneLia.Models
{
    public class StaticReferenceContactLensOrderType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
