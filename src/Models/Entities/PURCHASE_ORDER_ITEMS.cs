/*
 * Maps one purchase order line: the stock reference, quantity, price, discount and extended
 * amount, linked to its order by PURCHASE_ORDERID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class PURCHASE_ORDER_ITEMS
    {
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public DateTime? DATE_REQUIRED { get; set; }
        public string DESCRIPTION { get; set; }
        public decimal? DISCOUNT_PERCENT { get; set; }
        /// <summary>
        /// EXTENDEDEX is stored alongside QTY, LIST_PRICEEX and DISCOUNT_PERCENT, and no code here
        /// derives it from them.
        /// </summary>
        public decimal? EXTENDEDEX { get; set; }
        public string ITEM_COMMENT { get; set; }
        public decimal? LIST_PRICEEX { get; set; }
        public long? QTY { get; set; }
        public long? STOCK_ID { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        /// <summary>
        /// This key is nullable, so the relationship to the order is optional.
        /// </summary>
        public long? PURCHASE_ORDERID { get; set; }

        [ForeignKey(nameof(PURCHASE_ORDERID))]
        public virtual PURCHASE_ORDER PURCHASE_ORDER { get; set; }
    }
}
