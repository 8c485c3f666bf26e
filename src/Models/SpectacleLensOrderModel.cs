/*
 * Carries one spectacle lens order through the API as a flat bag of properties with no behaviour:
 * the patient and branch it belongs to, its dates and status flags, comments, frame and tint
 * barcodes, and a full set of lens values for each eye. Every per-eye field appears once with a
 * LEFT_ prefix and once with a RIGHT_ prefix. The ADDONS list holds the add-ons as separate
 * SpectacleLensOrderAddonModel entries. The nullable value types let a field be absent, so code
 * that reads them must handle null.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    /// <summary>
    /// The LEFT_ and RIGHT_ sets match one for one, 23 fields each. Adding, renaming or retyping a
    /// field on one eye needs the same change on the other, or the two sides stop mirroring.
    /// </summary>
    public class SpectacleLensOrderModel
    {
        /// <summary>The key of the SpectacleLensOrder entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        /// <summary>
        /// Nothing here creates the list, so ADDONS is null until a caller assigns it. Code that
        /// walks it must tell null apart from an empty list.
        /// </summary>
        public List<SpectacleLensOrderAddonModel> ADDONS { get; set; }
        public string API_STATUS { get; set; }
        public string BASE_CURVE { get; set; }
        public decimal? BOTTOM_PERCENT { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        /// <summary>
        /// CANCELLED is bool?, so unset, false and true are three different states.
        /// </summary>
        public bool? CANCELLED { get; set; }
        public long? CANCELLED_REASON_ID { get; set; }
        public string COMMENT { get; set; }
        public string CORRIDOR_LENGTH { get; set; }
        public decimal? DBL { get; set; }
        public string DELIVERY_BRANCH { get; set; }
        public string DISPENSER_IDENTIFIER { get; set; }
        public string DOMINANT_EYE { get; set; }
        public DateTime? ETA_DATE { get; set; }
        public string FOCAL_RANGE { get; set; }
        public string FRAME_SUPPLIER_IDENTIFIER { get; set; }
        public decimal? HEADEYE_COEFFICIENT { get; set; }
        public string INVOICE_NUMBER { get; set; }
        /// <summary>
        /// IS_SUNGLASS_FRAME is a plain bool, so an order that omits it reads as false rather than
        /// unknown.
        /// </summary>
        public bool IS_SUNGLASS_FRAME { get; set; }
        public string LEFT_ADD { get; set; }
        public string LEFT_AXIS { get; set; }
        /// <summary>
        /// BVD, fitting height, optical centre, pantoscopic tilt and segment height are decimal?,
        /// while sphere, cylinder, axis, add and PD are strings that this class never parses or
        /// range-checks.
        /// </summary>
        public decimal? LEFT_BVD { get; set; }
        public string LEFT_CYLINDER { get; set; }
        public string LEFT_DAB { get; set; }
        public string LEFT_FITORUNCUT { get; set; }
        public decimal? LEFT_FITTING_HEIGHT { get; set; }
        /// <summary>
        /// StaticReferenceCodeController lists IN and OUT as horizontal prism bases and UP and DOWN
        /// as vertical ones; here both the prism amount and its base are free strings.
        /// </summary>
        public string LEFT_HPRISM { get; set; }
        public string LEFT_HPRISM_TYPE { get; set; }
        public string LEFT_INTADD { get; set; }
        public string LEFT_LENSTYPE { get; set; }
        public string LEFT_LENS_BARCODE { get; set; }
        public string LEFT_NEARPD { get; set; }
        public string LEFT_NVA { get; set; }
        public decimal? LEFT_OPTCENTRE { get; set; }
        public decimal? LEFT_PANTO { get; set; }
        public string LEFT_PD { get; set; }
        public decimal? LEFT_SEGHEIGHT { get; set; }
        public string LEFT_SPHERE { get; set; }
        public string LEFT_STOCKGRIND { get; set; }
        public string LEFT_VA { get; set; }
        public string LEFT_VPRISM { get; set; }
        public string LEFT_VPRISM_TYPE { get; set; }
        public string LENSCOMMENT { get; set; }
        public string LITERALITY { get; set; }
        public string NVB { get; set; }
        public DateTime? ORDERED_DATE { get; set; }
        public string ORDER_COMMENTS { get; set; }
        public DateTime? ORDER_DATE { get; set; }
        /// <summary>
        /// PATIENT_ID is a non-nullable long, so an order sent without it reads as 0 rather than
        /// null.
        /// </summary>
        public long PATIENT_ID { get; set; }
        public string PRACTICE_COMMENTS { get; set; }
        public bool? PRINT_ON_CARD { get; set; }
        public bool? PRINT_ON_ORDER { get; set; }
        public decimal? READING_DISTANCE { get; set; }
        public DateTime? RECEIVED_DATE { get; set; }
        public string REFERENCE { get; set; }
        public DateTime? REQUIRED_DATE { get; set; }
        public string RIGHT_ADD { get; set; }
        public string RIGHT_AXIS { get; set; }
        public decimal? RIGHT_BVD { get; set; }
        public string RIGHT_CYLINDER { get; set; }
        public string RIGHT_DAB { get; set; }
        public string RIGHT_FITORUNCUT { get; set; }
        public decimal? RIGHT_FITTING_HEIGHT { get; set; }
        public string RIGHT_HPRISM { get; set; }
        public string RIGHT_HPRISM_TYPE { get; set; }
        public string RIGHT_INTADD { get; set; }
        public string RIGHT_LENSTYPE { get; set; }
        public string RIGHT_LENS_BARCODE { get; set; }
        public string RIGHT_NEARPD { get; set; }
        public string RIGHT_NVA { get; set; }
        public decimal? RIGHT_OPTCENTRE { get; set; }
        public decimal? RIGHT_PANTO { get; set; }
        public string RIGHT_PD { get; set; }
        public decimal? RIGHT_SEGHEIGHT { get; set; }
        public string RIGHT_SPHERE { get; set; }
        public string RIGHT_STOCKGRIND { get; set; }
        public string RIGHT_VA { get; set; }
        public string RIGHT_VPRISM { get; set; }
        public string RIGHT_VPRISM_TYPE { get; set; }
        public DateTime? RXDATE { get; set; }
        public string SPECFRAME_BARCODE { get; set; }
        public string SPECLENS_TINT_BARCODE { get; set; }
        public decimal? STABILITY_COEFFICIENT { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string TINT_GRAD_UNIFORM { get; set; }
        public string TINT_LAB_INHOUSE { get; set; }
        public decimal? TOP_PERCENT { get; set; }
        public string WARRANTY { get; set; }
        public string WHEN_READY { get; set; }
        public string WHEN_READY_TEXT { get; set; }
        public decimal? WRAP { get; set; }
    }
}
