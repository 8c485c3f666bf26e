/*
 * Holds one spectacle prescription as the API sends and receives it: the patient, the optometrist,
 * the prescription and expiry dates, comments, and the refraction for each eye as paired LEFT_ and
 * RIGHT_ fields. Every lens value is a string, so numbers such as sphere or axis arrive unparsed,
 * and this class does no range check.
 */
using System;

namespace SolneLia.Models
{
    public class SpectacleLensRxModel
    {
        /// <summary>The key of the SpectacleLensRx entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string COMMENT { get; set; }
        public DateTime? EXPIRY_DATE { get; set; }
        public string LEFT_ADD { get; set; }
        public string LEFT_AXIS { get; set; }
        public string LEFT_CYLINDER { get; set; }
        /// <summary>
        /// LEFT_EYE_ONLY and RIGHT_EYE_ONLY are plain bools that default to false. Nothing here
        /// stops both from being true.
        /// </summary>
        public bool LEFT_EYE_ONLY { get; set; }
        public string LEFT_HPRISM { get; set; }
        public string LEFT_HPRISM_TYPE { get; set; }
        public string LEFT_INTADD { get; set; }
        public string LEFT_LENS_BARCODE { get; set; }
        public string LEFT_NEARPD { get; set; }
        public string LEFT_PD { get; set; }
        public string LEFT_SPHERE { get; set; }
        public string LEFT_VPRISM { get; set; }
        public string LEFT_VPRISM_TYPE { get; set; }
        /// <summary>
        /// OPTOMETRIST_ID and PATIENT_ID are non-nullable, so an unset one reads as 0.
        /// </summary>
        public long OPTOMETRIST_ID { get; set; }
        public long PATIENT_ID { get; set; }
        public string PRACTICE_COMMENT { get; set; }
        public string RIGHT_ADD { get; set; }
        public string RIGHT_AXIS { get; set; }
        public string RIGHT_CYLINDER { get; set; }
        public bool RIGHT_EYE_ONLY { get; set; }
        public string RIGHT_HPRISM { get; set; }
        public string RIGHT_HPRISM_TYPE { get; set; }
        public string RIGHT_INTADD { get; set; }
        public string RIGHT_LENS_BARCODE { get; set; }
        public string RIGHT_NEARPD { get; set; }
        public string RIGHT_PD { get; set; }
        public string RIGHT_SPHERE { get; set; }
        public string RIGHT_VPRISM { get; set; }
        public string RIGHT_VPRISM_TYPE { get; set; }
        public DateTime? RXDATE { get; set; }
    }
}
