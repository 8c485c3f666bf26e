/*
 * Carries a supplier's identity, address and contact details as plain strings, without the audit
 * fields and navigations that SuppliersModel has.
 */
namespace SolneLia.Models
{
    public class SupplierModel
    {
        /// <summary>The key of the Supplier entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string NAME { get; set; }
        /// <summary>
        /// ABN, POSTCODE and the phone numbers are strings, so leading zeros and spacing survive,
        /// and no format check happens in this class.
        /// </summary>
        public string ABN { get; set; }
        public string ADDRESS { get; set; }
        public string SUBURB { get; set; }
        public string STATE { get; set; }
        public string POSTCODE { get; set; }
        public string CONTACT { get; set; }
        public string TELEPHONE1 { get; set; }
        public string TELEPHONE2 { get; set; }
        public string FAX { get; set; }
        public string GENERAL_EMAIL { get; set; }
        public string GENERAL_WEB { get; set; }
        public string ORDER_EMAIL { get; set; }
        public string ORDER_WEB { get; set; }
    }
}
