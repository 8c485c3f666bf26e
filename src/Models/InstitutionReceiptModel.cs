using System;

namespace SolneLia.Models
{
    public class InstitutionReceiptModel
    {
        /// <summary>The key of the InstitutionReceipt entity set; a new receipt gets its ID on save.</summary>
        public long ID { get; set; }
        public long? INVOICE_ID { get; set; }
        public long? INSTITUTION_ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public long OPTOMETRIST_ID { get; set; }
        public string PAYMENT_TYPE_CODE { get; set; }
        public long? PATIENT_ID { get; set; }
        public DateTime? DATE_OF_PAYMENT { get; set; }
        public decimal PAID_AMOUNT { get; set; }
    }
}
