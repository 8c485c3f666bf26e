/*
 * Holds practice-wide settings: the tax rate, business contact details, a software type code,
 * three-slot preference lists and patient field validation settings. No audit fields or
 * navigations are declared.
 */
namespace SolneLia.Models
{
    public class SYSTEMSETTING
    {
        public long ID { get; set; }
        /// <summary>
        /// TAXRATE is a double, while money amounts across these classes are decimal. Applying it
        /// to a price therefore needs a conversion and care over rounding.
        /// </summary>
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
        /// <summary>
        /// Each preference group comes as slots _1 to _3 of plain strings. Their allowed values and
        /// order of use are set by the code that reads them.
        /// </summary>
        public string PREF_APPOINTMENTS_1 { get; set; }
        public string PREF_APPOINTMENTS_2 { get; set; }
        public string PREF_APPOINTMENTS_3 { get; set; }
        public string PREF_MARKETING_1 { get; set; }
        public string PREF_MARKETING_2 { get; set; }
        public string PREF_MARKETING_3 { get; set; }
        public string PREF_ORDERCOLL_1 { get; set; }
        public string PREF_ORDERCOLL_2 { get; set; }
        public string PREF_ORDERCOLL_3 { get; set; }
        public string PREF_RECALLINT_1 { get; set; }
        public string PREF_RECALLINT_2 { get; set; }
        public string PREF_RECALLINT_3 { get; set; }
        public string PREF_RECALLSUB_1 { get; set; }
        public string PREF_RECALLSUB_2 { get; set; }
        public string PREF_RECALLSUB_3 { get; set; }
        public string PREF_TELEPHONE_1 { get; set; }
        public string PREF_TELEPHONE_2 { get; set; }
        public string PREF_TELEPHONE_3 { get; set; }
        /// <summary>
        /// The VALIDATE_ settings are strings rather than flags, so their accepted values are
        /// defined wherever they are read.
        /// </summary>
        public string VALIDATE_HEALTH_FUND_NUMBER { get; set; }
        public string VALIDATE_HEALTH_FUND_REFERENCE { get; set; }
        public string VALIDATE_PATIENT_BIRTHDATE { get; set; }
        public string VALIDATE_PATIENT_EMAILADDRESS { get; set; }
        public string VALIDATE_PATIENT_GENDER { get; set; }
        public string VALIDATE_PATIENT_HEALTHFUND { get; set; }
        public string VALIDATE_PATIENT_MEDICARENUMBER { get; set; }
        public string VALIDATE_PATIENT_MEDICAREREFERENCE { get; set; }
        public string VALIDATE_PATIENT_MOBILENUMBER { get; set; }
        public string VALIDATE_PATIENT_RESIDENTIAL_ADDRESS { get; set; }
        public string VALIDATE_PATIENT_SOURCE { get; set; }
    }
}
