using System;

namespace SolneLia.Models
{
    /// <summary>One line of a purchase order: the stock item (ID within its stock type) and what is ordered.</summary>
    public class PurchaseOrderItemsModel
    {
        public int STOCK_TYPE_ID { get; set; }
        public long STOCK_ITEM_ID { get; set; }
        public long? QTY { get; set; }
        public decimal? LIST_PRICEEX { get; set; }
        public decimal? DISCOUNT_PERCENT { get; set; }
        public DateTime? DATE_REQUIRED { get; set; }
        public string ITEM_COMMENT { get; set; }
    }
}
