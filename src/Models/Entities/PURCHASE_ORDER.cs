/*
 * Maps a purchase order header: supplier, status, dates, total, and invoice and delivery branch
 * details stored as text. Its line items are held in PURCHASE_ORDER_ITEMS. The lines link back
 * through a nullable PURCHASE_ORDERID, so a line can exist without an order.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class PURCHASE_ORDER
    {
        public PURCHASE_ORDER()
        {
            // The set is initialised empty so that lines can be added to a new order before it is
            // saved.
            PURCHASE_ORDER_ITEMS = new HashSet<PURCHASE_ORDER_ITEMS>();
        }

        public long ID { get; set; }
        /// <summary>
        /// The _INVOICE and _DELIVERY groups are plain strings stored on the order itself rather
        /// than looked up from a branch row.
        /// </summary>
        public string BRANCH_ABN_INVOICE { get; set; }
        public string BRANCH_ADDRESS_DELIVERY { get; set; }
        public string BRANCH_ADDRESS_INVOICE { get; set; }
        public string BRANCH_IDENTIFIER_INVOICE { get; set; }
        public string BRANCH_NAME_DELIVERY { get; set; }
        public string BRANCH_NAME_INVOICE { get; set; }
        public string BRANCH_POSTCODE_DELIVERY { get; set; }
        public string BRANCH_POSTCODE_INVOICE { get; set; }
        public string BRANCH_STATE_DELIVERY { get; set; }
        public string BRANCH_STATE_INVOICE { get; set; }
        public string BRANCH_SUBURB_DELIVERY { get; set; }
        public string BRANCH_SUBURB_INVOICE { get; set; }
        public string COMMENTS { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public bool? EQ_EBP { get; set; }
        public bool? EQ_GENER { get; set; }
        public bool? EQ_STAFF_JOB { get; set; }
        public string IDENTIFIER { get; set; }
        public DateTime? ORDERED_DATE { get; set; }
        public long? ORDERID { get; set; }
        public int? ORDER_TYPE { get; set; }
        public DateTime? PURCHASE_DATE { get; set; }
        public string PURCHASE_ORDER_STATUS { get; set; }
        public string REFERENCE { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_NAME { get; set; }
        /// <summary>
        /// TOTAL is a stored value, and nothing in this class recomputes it from the lines.
        /// </summary>
        public decimal? TOTAL { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }

        public virtual ICollection<PURCHASE_ORDER_ITEMS> PURCHASE_ORDER_ITEMS { get; set; }
    }
}
