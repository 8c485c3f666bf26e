/*
 * A full patient record as one flat object: names, branch, optometrist, residential, postal and
 * charge-to addresses, phones and email, contact preferences, health fund and Medicare
 * identifiers, notes and privacy-policy consent. Unlike PatientsModel it carries no audit dates or
 * users, and INACTIVE is a plain bool.
 */
using System;

namespace SolneLia.Models
{
    public class PatientModel
    {
        /// <summary>The key of the Patient entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string TITLE { get; set; }
        public string GIVEN { get; set; }
        public string MIDDLE { get; set; }
        public string SURNAME { get; set; }
        public string NICKNAME { get; set; }
        public string SALUTATION { get; set; }
        public string GENDER { get; set; }
        public DateTime? BIRTHDATE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        /// <summary>
        /// OPTOMETRIST_ID is a non-nullable long, so a value that is never set reads 0 rather than
        /// null.
        /// </summary>
        public long OPTOMETRIST_ID { get; set; }
        public string RESIDENT_ADDRESS { get; set; }
        public string RESIDENT_SUBURB { get; set; }
        public string RESIDENT_STATE { get; set; }
        public string RESIDENT_POSTCODE { get; set; }
        public string POSTAL_ADDRESS { get; set; }
        public string POSTAL_SUBURB { get; set; }
        public string POSTAL_STATE { get; set; }
        public string POSTAL_POSTCODE { get; set; }
        /// <summary>
        /// The charge-to block is a separate name and address; nothing here copies the resident or
        /// postal address into it when it is empty.
        /// </summary>
        public string CHARGE_TO_NAME { get; set; }
        public string CHARGE_TO_SALUTATION { get; set; }
        public string CHARGE_TO_ADDRESS { get; set; }
        public string CHARGE_TO_SUBURB { get; set; }
        public string CHARGE_TO_STATE { get; set; }
        public string CHARGE_TO_POSTCODE { get; set; }
        public string HOME_PHONE { get; set; }
        public string OFFICE_PHONE { get; set; }
        public string MOBILE_PHONE { get; set; }
        /// <summary>
        /// NOMOBILE and NOEMAIL sit beside MOBILE_PHONE and EMAIL, and the type does not check that
        /// a flag and its value agree.
        /// </summary>
        public bool? NOMOBILE { get; set; }
        public string EMAIL { get; set; }
        public bool? NOEMAIL { get; set; }
        /// <summary>
        /// The three IS_BAD flags are nullable, so null means not recorded, which is distinct from
        /// false.
        /// </summary>
        public bool? IS_BADADDRESS { get; set; }
        public bool? IS_BADEMAIL { get; set; }
        public bool? IS_BADPHONE { get; set; }
        public string PREF_APPOINTMENTS { get; set; }
        public string PREF_MARKETING { get; set; }
        public string PREF_ORDERCOLL { get; set; }
        public string PREF_RECALLINT { get; set; }
        public string PREF_RECALLSUB { get; set; }
        public string PREF_TELEPHONE { get; set; }
        public string OCCUPATION { get; set; }
        public string SOURCE { get; set; }
        public string REFERENCE { get; set; }
        public string HEALTHFUND_IDENTIFIER { get; set; }
        public string MEMBER_NUMBER { get; set; }
        /// <summary>
        /// Reference numbers are double? while member and Medicare numbers are text; a double keeps
        /// no leading zeros.
        /// </summary>
        public double? HEALTHFUND_REFNO { get; set; }
        public bool? NO_HEALTHFUND { get; set; }
        public string MEDICARE_NUMBER { get; set; }
        public double? MEDICARE_REFNO { get; set; }
        /// <summary>
        /// MEDICARE_EXPIRY is free text, not a date, so its format is whatever the caller sends.
        /// </summary>
        public string MEDICARE_EXPIRY { get; set; }
        public string DVA_NUMBER { get; set; }
        public string DVA_DETAILS { get; set; }
        public string NHI_NUMBER { get; set; }
        public string HEARAID_GUID { get; set; }
        public bool? MAIN_CONTACT { get; set; }
        public bool INACTIVE { get; set; }
        public string APPOINTMENT_NOTE { get; set; }
        public string GENERAL_NOTES { get; set; }
        public string SPECIAL_NOTE { get; set; }
        public bool? IS_ADVISED_OF_PRIVACY_POLICY { get; set; }
        /// <summary>
        /// The privacy-policy flag, time and user are each nullable and set independently of one
        /// another.
        /// </summary>
        public DateTime? ADVISED_OF_PRIVACY_POLICY_DATETIME { get; set; }
        public string ADVISED_OF_PRIVACY_POLICY_USER { get; set; }
    }
}
