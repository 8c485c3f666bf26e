namespace SolneLia.Models
{
    /// <summary>A stock type; BARCODE_QUEUE tells whether its items can be queued for barcode printing.</summary>
    public class StaticReferenceStockType
    {
        public long ID { get; set; }
        public string NAME { get; set; }
        public bool BARCODE_QUEUE { get; set; }
    }
}
