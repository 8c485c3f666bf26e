namespace SolneLia.Models
{
    /// <summary>A stock item of a branch to queue for barcode printing.</summary>
    public class BarcodeQueueItemModel
    {
        /// <summary>The key of the entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public long STOCK_ID { get; set; }
        public long? STOCK_TYPE { get; set; }
    }
}
