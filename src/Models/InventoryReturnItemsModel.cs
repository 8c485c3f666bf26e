namespace SolneLia.Models
{
    /// <summary>One line of a return: the stock item (ID within its stock type) and what goes back.</summary>
    public class InventoryReturnItemsModel
    {
        public long ID { get; set; }
        public int STOCK_TYPE_ID { get; set; }
        public long? QTY { get; set; }
        public decimal? LIST_PRICEEX { get; set; }
    }
}
