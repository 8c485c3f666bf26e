/*
 * Represents one line of a stock arrival. It holds the stock item by STOCK_ID and STOCK_TYPE, the
 * quantity, and the list, cost, discount, GST and sell figures captured for it. It links to its
 * arrival header through the nullable STOCK_ARRIVALID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class STOCK_ARRIVAL_ITEMS
    {
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public bool? BARCODE_QUEUE { get; set; }
        public decimal? COSTEX { get; set; }
        public decimal? COSTINC { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string DESCRIPTION { get; set; }
        /// <summary>
        /// Discount is held three ways: dollars ex GST, dollars inc GST and a percentage. The class
        /// does not reconcile them, so a writer that changes one must update the others itself.
        /// </summary>
        public decimal? DISCOUNT_DOLLAR_EX { get; set; }
        public decimal? DISCOUNT_DOLLAR_INC { get; set; }
        public decimal? DISCOUNT_PERCENT { get; set; }
        public bool? DISPLAY_STOCK { get; set; }
        public bool? EXPORTED { get; set; }
        public decimal? EXTENDEDEX { get; set; }
        public decimal? GST { get; set; }
        public bool? IS_GST { get; set; }
        public string ITEM_COMMENT { get; set; }
        public decimal? LIST_PRICEEX { get; set; }
        public long? QTY { get; set; }
        public decimal? SELL_PRICEINC { get; set; }
        public long? STOCK_ID { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public string USER_ADDED { get; set; }
        public long? STOCK_ARRIVALID { get; set; }

        [ForeignKey(nameof(STOCK_ARRIVALID))]
        public virtual STOCK_ARRIVAL STOCK_ARRIVAL { get; set; }
    }
}
