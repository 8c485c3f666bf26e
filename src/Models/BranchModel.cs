namespace SolneLia.Models
{
    public class BranchModel
    {
        /// <summary>The key of the Branch entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string NAME { get; set; }
        public string ABN { get; set; }
        public string ADDRESS { get; set; }
        public string SUBURB { get; set; }
        public string STATE { get; set; }
        public string POSTCODE { get; set; }
        public string PHONE { get; set; }
        public string FAX { get; set; }
        public string EMAIL { get; set; }
        public string WEBSITE { get; set; }
        public string BUSINESS_PROVIDER_NUMBER { get; set; }
    }
}
