namespace SolneLia.Models
{
    /// <summary>One of the status codes of frames and sunglasses.</summary>
    public class StaticReferenceStockItemStatus
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
