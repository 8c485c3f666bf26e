/*
 * Describes stock sent back to a supplier from a branch. It holds return dates, the credit note
 * number and dates, freight and other charges, stored totals, and hold, credit-applied and export
 * flags. Its STOCK_RETURN_ITEMS lines refer back to it through STOCK_RETURNID.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class STOCK_RETURN
    {
        public STOCK_RETURN()
        {
            // Initialising to an empty set means a new return's item collection is not null until
            // a caller assigns a different one.
            STOCK_RETURN_ITEMS = new HashSet<STOCK_RETURN_ITEMS>();
        }

        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string COMMENTS { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public bool? EQ_CREDIT_APPLIED { get; set; }
        public bool? EQ_HOLD { get; set; }
        public bool? EXPORTED { get; set; }
        public bool? EXPORTED_C { get; set; }
        public bool? EXPORTED_D { get; set; }
        /// <summary>
        /// GST_RATE is stored on the return itself as a decimal, separate from
        /// SYSTEMSETTING.TAXRATE, which is a double. The totals here are not recalculated from it.
        /// </summary>
        public decimal? GST_RATE { get; set; }
        public decimal? PAID { get; set; }
        public string REFERENCE { get; set; }
        public string RETURN_CREDITNOTE_NO { get; set; }
        public DateTime? RETURN_CREDIT_DATE { get; set; }
        public DateTime? RETURN_CREDIT_ENT_DATE { get; set; }
        public DateTime? RETURN_DATE { get; set; }
        public decimal? RETURN_FREIGHT_EXGST { get; set; }
        public decimal? RETURN_FREIGHT_INCGST { get; set; }
        public bool? RETURN_FREIGHT_IS_GST { get; set; }
        public decimal? RETURN_OTHERITEM_AMOUNTEX { get; set; }
        public decimal? RETURN_OTHERITEM_AMOUNTINC { get; set; }
        public string RETURN_OTHERITEM_DETAILS { get; set; }
        public bool? RETURN_OTHERITEM_IS_GST { get; set; }
        public int? RETURN_TYPE { get; set; }
        public decimal? SUB_TOTAL { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public decimal? TOTAL { get; set; }
        public decimal? TOTAL_GST { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }

        public virtual ICollection<STOCK_RETURN_ITEMS> STOCK_RETURN_ITEMS { get; set; }
    }
}
