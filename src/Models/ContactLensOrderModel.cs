/*
 * Flat data shape for one contact lens order. It holds matching left and right eye lens values,
 * quantities and tints, plus patient, branch, dispenser and supplier links, comments, print flags,
 * and order, received and required dates. Compared with ContactLensOrdersModel, it holds the
 * cancel reason as a numeric ID rather than text, and it has no expiry date or added/edited audit
 * fields.
 */
using System;

namespace SolneLia.Models
{
    public class ContactLensOrderModel
    {
        /// <summary>The key of the ContactLensOrder entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string API_STATUS { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        /// <summary>
        /// Nullable, so the cancelled state can be true, false or not given at all.
        /// </summary>
        public bool? CANCELLED { get; set; }
        /// <summary>
        /// A numeric reference; ContactLensOrdersModel carries the reason as text in
        /// CANCELLED_REASON instead.
        /// </summary>
        public long? CANCELLED_REASON_ID { get; set; }
        public string COMMENT { get; set; }
        public string DELIVERY_BRANCH { get; set; }
        public string DISPENSER_IDENTIFIER { get; set; }
        /// <summary>
        /// Eye values are strings, so they keep whatever text was entered; nothing here parses them
        /// or checks ranges. Each LEFT_ field has a RIGHT_ twin of the same type further down.
        /// </summary>
        public string LEFT_ADD { get; set; }
        public string LEFT_AXIS { get; set; }
        public string LEFT_BASE_CURVE_1 { get; set; }
        public string LEFT_BASE_CURVE_2 { get; set; }
        public string LEFT_BASE_CURVE_3 { get; set; }
        public string LEFT_BOTTOM { get; set; }
        public string LEFT_CYL { get; set; }
        public string LEFT_DIAMETER_1 { get; set; }
        public string LEFT_DIAMETER_2 { get; set; }
        public string LEFT_DIAMETER_3 { get; set; }
        public string LEFT_DNHML { get; set; }
        public string LEFT_LENS_BARCODE { get; set; }
        public string LEFT_LENS_DESCRIPTION { get; set; }
        public string LEFT_MONO_DN { get; set; }
        public string LEFT_OPTIC_SIZE { get; set; }
        /// <summary>
        /// Nullable, so a missing quantity is null and stays distinct from 0.
        /// </summary>
        public long? LEFT_QTY { get; set; }
        public string LEFT_SPHERE { get; set; }
        public string LEFT_SPHERE2 { get; set; }
        public string LEFT_TINT_IDENTIFIER { get; set; }
        public string LEFT_TOP { get; set; }
        public string LENSCOMMENT { get; set; }
        /// <summary>
        /// ORDERED_DATE and ORDER_DATE are separate nullable dates, and the model does not tie one
        /// to the other.
        /// </summary>
        public DateTime? ORDERED_DATE { get; set; }
        public string ORDER_COMMENTS { get; set; }
        public DateTime? ORDER_DATE { get; set; }
        /// <summary>
        /// Non-nullable, so an order built without a patient holds 0 here, not null.
        /// </summary>
        public long PATIENT_ID { get; set; }
        public string PRACTICE_COMMENTS { get; set; }
        public bool? PRINT_ON_CARD { get; set; }
        public bool? PRINT_ON_ORDER { get; set; }
        public DateTime? RECEIVED_DATE { get; set; }
        public string REFERENCE { get; set; }
        public DateTime? REQUIRED_DATE { get; set; }
        public string RIGHT_ADD { get; set; }
        public string RIGHT_AXIS { get; set; }
        public string RIGHT_BASE_CURVE_1 { get; set; }
        public string RIGHT_BASE_CURVE_2 { get; set; }
        public string RIGHT_BASE_CURVE_3 { get; set; }
        public string RIGHT_BOTTOM { get; set; }
        public string RIGHT_CYL { get; set; }
        public string RIGHT_DIAMETER_1 { get; set; }
        public string RIGHT_DIAMETER_2 { get; set; }
        public string RIGHT_DIAMETER_3 { get; set; }
        public string RIGHT_DNHML { get; set; }
        public string RIGHT_LENS_BARCODE { get; set; }
        public string RIGHT_LENS_DESCRIPTION { get; set; }
        public string RIGHT_MONO_DN { get; set; }
        public string RIGHT_OPTIC_SIZE { get; set; }
        public long? RIGHT_QTY { get; set; }
        public string RIGHT_SPHERE { get; set; }
        public string RIGHT_SPHERE2 { get; set; }
        public string RIGHT_TINT_IDENTIFIER { get; set; }
        public string RIGHT_TOP { get; set; }
        public DateTime? RXDATE { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public bool? TRIAL_ONLY { get; set; }
        public string WARRANTY { get; set; }
        public DateTime? WARRANTY_EXPIRY { get; set; }
        public string WHEN_READY { get; set; }
        public string WHEN_READY_TEXT { get; set; }
    }
}
