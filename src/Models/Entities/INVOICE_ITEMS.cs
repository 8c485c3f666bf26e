/*
 * Entity for an invoice line: GST, rebate and rebate-paid values, stock type, charge-to text,
 * exported flag and edit audit data. It is tied to its invoice by INVOICEID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class INVOICE_ITEMS
    {
        public long ID { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public bool? EXPORTED { get; set; }
        public bool? IS_GST { get; set; }
        public decimal? REBATE { get; set; }
        public decimal? REBATE_PAID { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string USER_EDITED { get; set; }
        /// <summary>
        /// Nullable, so an item row may have no invoice.
        /// </summary>
        public long? INVOICEID { get; set; }
        public string CHARGETO { get; set; }

        [ForeignKey(nameof(INVOICEID))]
        public virtual INVOICE INVOICE { get; set; }
    }
}
