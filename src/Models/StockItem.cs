/*
 * Holds one stock item's identity, type, supplier code, prices, tax and display flags, quantity,
 * discount, comment and required date.
 */
using System;
using Common.ReferenceData;

namespace SolneLia.Models
{
    /// <summary>One stock record with its row for one branch (ItemBranch: the *_BRANCH entity, or null).</summary>
    public class StockItem
    {
        public string Barcode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// ItemBranch is typed object, so every reader must cast it to the branch type it expects
        /// and handle null.
        /// </summary>
        public object ItemBranch { get; set; }
        public decimal ListPriceEx { get; set; }
        public decimal SellPriceInc { get; set; }
        public long StockId { get; set; }
        public StockType StockType { get; set; }
        public string SupplierStockCode { get; set; }
        public bool IsTaxable { get; set; }
        public bool IsDisplay { get; set; }
        /// <summary>
        /// Qty is a long and DiscountPercent a decimal, and neither has a range check here.
        /// </summary>
        public long Qty { get; set; }
        public decimal DiscountPercent { get; set; }
        public string ItemComment { get; set; }
        public DateTime? DateRequired { get; set; }
    }
}
