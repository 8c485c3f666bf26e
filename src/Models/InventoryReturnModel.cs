/*
 * A stock return: header values for branch, supplier, reference, credit note, freight and one
 * other charge, plus a list of InventoryReturnItemsModel lines.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class InventoryReturnModel
    {
        /// <summary>The key of the InventoryReturn entity set; a new return's ID is given by the database.</summary>
        public long ID { get; set; }
        public int? RETURN_TYPE_ID { get; set; }
        public DateTime? RETURN_DATE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string REFERENCE { get; set; }
        public string COMMENTS { get; set; }
        public string CREDITNOTE_NO { get; set; }
        public DateTime? CREDIT_DATE { get; set; }
        public DateTime? CREDIT_ENT_DATE { get; set; }
        /// <summary>
        /// Freight and the other charge each pair an amount with its own nullable GST flag, so
        /// null, true and false are three distinct states for each.
        /// </summary>
        public decimal? FREIGHT_EXGST { get; set; }
        public bool? FREIGHT_IS_GST { get; set; }
        public string OTHERITEM_DETAILS { get; set; }
        public decimal? OTHERITEM_AMOUNTEX { get; set; }
        public bool? OTHERITEM_IS_GST { get; set; }
        public List<InventoryReturnItemsModel> ITEMS { get; set; }
    }
}
