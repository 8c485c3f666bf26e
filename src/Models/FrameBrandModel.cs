namespace SolneLia.Models
{
    public class FrameBrandModel
    {
        /// <summary>The key of the FrameBrand entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public long? SUPPLIER_ID { get; set; }
        public bool DOWNLOAD { get; set; }
    }
}
