/*
 * Holds a health fund's identifier, name, contact and address details, notes and a REBATE flag,
 * with no audit fields or navigations.
 */
namespace SolneLia.Models
{
    public class HealthFundsModel
    {
        public long ID { get; set; }
        public string ADDRESS { get; set; }
        public string CONTACT { get; set; }
        public string EMAIL { get; set; }
        public string FAX { get; set; }
        public string IDENTIFIER { get; set; }
        public string NAME { get; set; }
        public string NOTES { get; set; }
        public string PHONE1 { get; set; }
        public string PHONE2 { get; set; }
        public string POSTCODE { get; set; }
        /// <summary>
        /// REBATE is nullable, so null must be handled separately from false.
        /// </summary>
        public bool? REBATE { get; set; }
        public string STATE { get; set; }
        public string SUBURB { get; set; }
        public string WEBSITE { get; set; }
    }
}
