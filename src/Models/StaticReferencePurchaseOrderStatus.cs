namespace SolneLia.Models
{
    public class StaticReferencePurchaseOrderStatus
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
