/*
 * Carries a stock arrival as submitted: header fields plus ITEMS lines, each naming a stock item
 * and its stock type with quantity, list price, discount and comment.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class InventoryArrivalModel
    {
        /// <summary>The key of the InventoryArrival entity set; a new arrival's ID is given by the database.</summary>
        public long ID { get; set; }
        public string INVOICE_NUMBER { get; set; }
        public DateTime? INVOICE_DATE { get; set; }
        public DateTime? ARRIVAL_DATE { get; set; }
        public int? ARRIVAL_TYPE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public long? PURCH_ORDER_ID { get; set; }
        public bool? FROM_PURCH_ORDER { get; set; }
        public string REFERENCE { get; set; }
        public string COMMENTS { get; set; }
        /// <summary>
        /// Freight and other-item charges come only ex GST, each with an IS_GST flag, whereas
        /// STOCK_ARRIVAL also stores inc-GST figures that are not supplied here.
        /// </summary>
        public decimal? FREIGHT_EXGST { get; set; }
        public bool? FREIGHT_IS_GST { get; set; }
        public string OTHERITEM_DETAILS { get; set; }
        public decimal? OTHERITEM_AMOUNTEX { get; set; }
        public bool? OTHERITEM_IS_GST { get; set; }
        /// <summary>
        /// ITEMS is not initialised, so it is null unless the caller sets it.
        /// </summary>
        public List<InventoryArrivalItemsModel> ITEMS { get; set; }
    }
}
