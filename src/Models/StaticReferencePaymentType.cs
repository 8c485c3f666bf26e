/*
 * Holds a payment type's code and name, and whether an institution pays.
 */
namespace SolneLia.Models
{
    public class StaticReferencePaymentType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
        public bool IS_INSTITUTION_PAYMENT { get; set; }
    }
}
