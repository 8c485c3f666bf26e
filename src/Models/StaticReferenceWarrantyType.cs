namespace SolneLia.Models
{
    public class StaticReferenceWarrantyType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
