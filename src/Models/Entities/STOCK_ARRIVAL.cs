/*
 * Describes a supplier delivery received at a branch: invoice details, freight and other charges,
 * stored totals, hold and export flags, and the STOCK_ARRIVAL_ITEMS lines that point back to it
 * through STOCK_ARRIVALID. SUB_TOTAL, TOTAL_GST and TOTAL are stored values; nothing here computes
 * them from the items.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class STOCK_ARRIVAL
    {
        public STOCK_ARRIVAL()
        {
            // The empty set lets lines be added to a new arrival before it is saved, without a
            // null check.
            STOCK_ARRIVAL_ITEMS = new HashSet<STOCK_ARRIVAL_ITEMS>();
        }

        public long ID { get; set; }
        public DateTime? ARRIVAL_DATE { get; set; }
        public int? ARRIVAL_TYPE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string COMMENTS { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public decimal? DISCOUNT { get; set; }
        public bool? EQ_COMPLETED { get; set; }
        public bool? EQ_HOLD { get; set; }
        public bool? EQ_HOLD_OVRR { get; set; }
        public bool? EQ_STAFF_JOB { get; set; }
        public bool? EXPORTED { get; set; }
        public bool? EXPORTED_C { get; set; }
        public bool? EXPORTED_D { get; set; }
        /// <summary>
        /// Freight and other-item charges are kept both ex and inc GST, each with its own GST flag.
        /// Nothing here derives one value from the other, so writers must keep each pair in step.
        /// </summary>
        public decimal? FREIGHT_EXGST { get; set; }
        public decimal? FREIGHT_INCGST { get; set; }
        public bool? FREIGHT_IS_GST { get; set; }
        public bool? FROM_JOB { get; set; }
        public bool? FROM_PURCH_ORDER { get; set; }
        public DateTime? INVOICE_DATE { get; set; }
        public string INVOICE_NUMBER { get; set; }
        public decimal? OTHERITEM_AMOUNTEX { get; set; }
        public decimal? OTHERITEM_AMOUNTINC { get; set; }
        public string OTHERITEM_DETAILS { get; set; }
        public bool? OTHERITEM_IS_GST { get; set; }
        public decimal? PAID { get; set; }
        public string PURCH_ORDER_NUM { get; set; }
        public string REFERENCE { get; set; }
        public decimal? SUB_TOTAL { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public decimal? TOTAL { get; set; }
        public decimal? TOTAL_GST { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }

        public virtual ICollection<STOCK_ARRIVAL_ITEMS> STOCK_ARRIVAL_ITEMS { get; set; }
    }
}
