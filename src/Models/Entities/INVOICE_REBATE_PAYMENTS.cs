/*
 * Maps a payment row that ties a paid amount and date to an invoice, invoice item, patient and
 * receipt through nullable IDs, with no navigation properties.
 */
using System;

namespace SolneLia.Models
{
    public class INVOICE_REBATE_PAYMENTS
    {
        public long ID { get; set; }
        public long? INVOICE_ID { get; set; }
        public long? INVOICE_ITEM_ID { get; set; }
        public long? PATIENT_ID { get; set; }
        public long? RECEIPT_ID { get; set; }
        public long? INSPAYCODE { get; set; }
        public DateTime? PAYMENT_DATE { get; set; }
        public decimal? PAID_AMOUNT { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
