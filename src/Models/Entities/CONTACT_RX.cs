/*
 * Entity row for a contact lens prescription. It holds matching left and right eye lens values,
 * eye and eye-only flags, lens codes and descriptions, a patient link, comments, a discount amount
 * and suppress-upload flag, a trial flag, prescription and expiry dates, and add/edit audit data.
 * Compared with ContactLensRxModel, it uses LEFT_LENSCODE and RIGHT_LENSCODE, makes its flags and
 * PATIENTID nullable, has no OPTOMETRIST_ID, and adds USER_IDENTIFIER.
 */
using System;

namespace SolneLia.Models
{
    public class CONTACT_RX
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string COMMENT { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public DateTime? EXPIRY_DATE { get; set; }
        /// <summary>
        /// Eye values are strings kept as entered, with no parsing or range check; each LEFT_ field
        /// has a RIGHT_ twin.
        /// </summary>
        public string LEFT_ADD { get; set; }
        public string LEFT_AXIS { get; set; }
        public string LEFT_BASE_CURVE_1 { get; set; }
        public string LEFT_BASE_CURVE_2 { get; set; }
        public string LEFT_BASE_CURVE_3 { get; set; }
        public string LEFT_CYL { get; set; }
        public string LEFT_DIAMETER_1 { get; set; }
        public string LEFT_DIAMETER_2 { get; set; }
        public string LEFT_DIAMETER_3 { get; set; }
        public string LEFT_DNHML { get; set; }
        /// <summary>
        /// LEFT_EYE and LEFT_EYE_ONLY are separate nullable flags, each true, false or unset.
        /// </summary>
        public bool? LEFT_EYE { get; set; }
        public bool? LEFT_EYE_ONLY { get; set; }
        public string LEFT_LENSCODE { get; set; }
        public string LEFT_LENS_DESCRIPTION { get; set; }
        public string LEFT_MONO_DN { get; set; }
        public string LEFT_OPTIC_SIZE { get; set; }
        public string LEFT_SPHERE { get; set; }
        public string LEFT_SPHERE2 { get; set; }
        /// <summary>
        /// Nullable decimal, so no recorded amount is null rather than 0.
        /// </summary>
        public decimal? NEXTCONTACTS_DISCOUNT_AMOUNT { get; set; }
        public bool? NEXTCONTACTS_SUPPRESS_UPLOAD { get; set; }
        /// <summary>
        /// Nullable, so a prescription row may carry no patient.
        /// </summary>
        public long? PATIENTID { get; set; }
        public string PRACTICE_COMMENT { get; set; }
        public string RIGHT_ADD { get; set; }
        public string RIGHT_AXIS { get; set; }
        public string RIGHT_BASE_CURVE_1 { get; set; }
        public string RIGHT_BASE_CURVE_2 { get; set; }
        public string RIGHT_BASE_CURVE_3 { get; set; }
        public string RIGHT_CYL { get; set; }
        public string RIGHT_DIAMETER_1 { get; set; }
        public string RIGHT_DIAMETER_2 { get; set; }
        public string RIGHT_DIAMETER_3 { get; set; }
        public string RIGHT_DNHML { get; set; }
        public bool? RIGHT_EYE { get; set; }
        public bool? RIGHT_EYE_ONLY { get; set; }
        public string RIGHT_LENSCODE { get; set; }
        public string RIGHT_LENS_DESCRIPTION { get; set; }
        public string RIGHT_MONO_DN { get; set; }
        public string RIGHT_OPTIC_SIZE { get; set; }
        public string RIGHT_SPHERE { get; set; }
        public string RIGHT_SPHERE2 { get; set; }
        public DateTime? RXDATE { get; set; }
        public bool? TRIAL_ONLY { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        public string USER_IDENTIFIER { get; set; }
    }
}
