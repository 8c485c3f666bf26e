namespace SolneLia.Models
{
    public class ContactLensBrandsModel
    {
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public string DESCRIPTION { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        /// <summary>The ID of the supplier whose IDENTIFIER the lens stores; null when no supplier has it.</summary>
        public long? SUPPLIER_ID { get; set; }
    }
}
