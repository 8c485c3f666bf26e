namespace SolneLia.Models
{
    /// <summary>One line of an arrival: the stock item (ID within its stock type) and what arrived.</summary>
    public class InventoryArrivalItemsModel
    {
        public long ID { get; set; }
        public int STOCK_TYPE_ID { get; set; }
        public long? QTY { get; set; }
        public decimal? LIST_PRICEEX { get; set; }
        public decimal? DISCOUNT_PERCENT { get; set; }
        public string ITEM_COMMENT { get; set; }
    }
}
