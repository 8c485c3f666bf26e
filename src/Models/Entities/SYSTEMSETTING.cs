namespace SolneLia.Models
{
    public class SYSTEMSETTING
    {
        public long ID { get; set; }
        public double? TAXRATE { get; set; }
        public string BUSINESS_NAME { get; set; }
        public string ADDRESS { get; set; }
        public string SUBURB { get; set; }
        public string STATE { get; set; }
        public string POSTCODE { get; set; }
        public string PHONE { get; set; }
        public string FAX { get; set; }
        public string EMAIL { get; set; }
        public string WEBSITE { get; set; }
        public short? SOFTWARETYPE { get; set; }
    }
}
