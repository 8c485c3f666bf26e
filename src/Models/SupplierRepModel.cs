namespace SolneLia.Models
{
    public class SupplierRepModel
    {
        /// <summary>The key of the SupplierRep entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public long? SUPPLIER_ID { get; set; }
        public string FIRST_NAME { get; set; }
        public string SURNAME { get; set; }
        public string PHONE { get; set; }
        public string EMAIL { get; set; }
        public int RATING { get; set; }
    }
}
