/*
 * Payment row for an institution, keyed by INSTITUTION_IDENTIFIER. It holds the paid amount, the
 * payment date, from and to dates, and who added it and when.
 */
using System;

namespace SolneLia.Models
{
    public class INSTITUTION_PAYMENTS
    {
        public long ID { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public decimal? PAID_AMOUNT { get; set; }
        public DateTime? PAYMENT_DATE { get; set; }
        public DateTime? PAYMENT_FROM_DATE { get; set; }
        public DateTime? PAYMENT_TO_DATE { get; set; }
        public string USER_ADDED { get; set; }
    }
}
