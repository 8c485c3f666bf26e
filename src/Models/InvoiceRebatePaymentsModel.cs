/*
 * One rebate payment, tying a paid amount to an invoice, one of its items and a patient by their
 * IDs.
 */
namespace SolneLia.Models
{
    public class InvoiceRebatePaymentsModel
    {
        public long ID { get; set; }
        public long INVOICE_ID { get; set; }
        public long INVOICE_ITEM_ID { get; set; }
        public decimal PAID_AMOUNT { get; set; }
        public long PATIENT_ID { get; set; }
    }
}
