/*
 * A patient summary holding a subset of PatientModel's fields plus added and edited audit dates
 * and users. It leaves out the postal and charge-to addresses, preferences and notes; INACTIVE
 * here is nullable, so a missing value stays null instead of reading false.
 */
using System;

namespace SolneLia.Models
{
    public class PatientsModel
    {
        public long ID { get; set; }
        public string TITLE { get; set; }
        public string GIVEN { get; set; }
        public string MIDDLE { get; set; }
        public string SURNAME { get; set; }
        public string NICKNAME { get; set; }
        public string GENDER { get; set; }
        public DateTime? BIRTHDATE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string RESIDENT_ADDRESS { get; set; }
        public string RESIDENT_SUBURB { get; set; }
        public string RESIDENT_STATE { get; set; }
        public string RESIDENT_POSTCODE { get; set; }
        public string HOME_PHONE { get; set; }
        public string OFFICE_PHONE { get; set; }
        public string MOBILE_PHONE { get; set; }
        public string EMAIL { get; set; }
        public string SOURCE { get; set; }
        public string REFERENCE { get; set; }
        public string HEALTHFUND_IDENTIFIER { get; set; }
        public string MEMBER_NUMBER { get; set; }
        /// <summary>
        /// As in PatientModel, the two reference numbers are double? while the member number,
        /// Medicare number and Medicare expiry are strings.
        /// </summary>
        public double? HEALTHFUND_REFNO { get; set; }
        public string MEDICARE_NUMBER { get; set; }
        public double? MEDICARE_REFNO { get; set; }
        public string MEDICARE_EXPIRY { get; set; }
        public string DVA_NUMBER { get; set; }
        public string NHI_NUMBER { get; set; }
        public bool? INACTIVE { get; set; }
        /// <summary>
        /// The audit fields are all nullable, and the type sets none of them itself.
        /// </summary>
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
