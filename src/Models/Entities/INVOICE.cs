/*
 * Entity for an invoice: patient link, sale date, total, exported flag and its item rows.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class INVOICE
    {
        /// <summary>
        /// Starts the item collection empty rather than null.
        /// </summary>
        public INVOICE()
        {
            INVOICE_ITEMS = new HashSet<INVOICE_ITEMS>();
        }

        public long ID { get; set; }
        public bool? EXPORTED { get; set; }
        public long? PATIENTID { get; set; }
        public DateTime? SALE_DATE { get; set; }
        public decimal? TOTAL { get; set; }

        public virtual ICollection<INVOICE_ITEMS> INVOICE_ITEMS { get; set; }
    }
}
