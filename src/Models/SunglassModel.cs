/*
 * Carries one sunglass record: its descriptive fields, the supplier, brand and other identifiers,
 * and a nested BRANCH_INFO for values per branch. Sizes are double?, flags are bool? and UVRATING
 * is int?, so each of them may arrive as null.
 */
namespace SolneLia.Models
{
    /// <summary>A sunglass with its branch values.</summary>
    public class SunglassModel
    {
        /// <summary>The key of the entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string ACCOUNT_DESCRIPTION { get; set; }
        public string BARCODE { get; set; }
        /// <summary>
        /// BRANCH_INFO is a separate object, so its values are null as a whole when no branch data
        /// came with the record.
        /// </summary>
        public BRANCH_INFO BRANCH_INFO { get; set; }
        public string BRAND_IDENTIFIER { get; set; }
        public string CATEGORY_IDENTIFIER { get; set; }
        public string COLOUR_CODE { get; set; }
        public string COLOUR_DESCRIPTION { get; set; }
        public string CONSTRUCTION_IDENTIFIER { get; set; }
        public double? DEPTH { get; set; }
        public string DESCRIPTION { get; set; }
        public double? DIAG { get; set; }
        /// <summary>
        /// GENDER_CODE and STATUS are free strings. StaticReferenceCodeController holds the frame
        /// and sunglass gender codes B, F, M and C, and the statuses N, C and D.
        /// </summary>
        public string GENDER_CODE { get; set; }
        public bool? HEALTH_FUND { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public bool? IS_GST { get; set; }
        public string MATERIAL_IDENTIFIER { get; set; }
        public string MODEL { get; set; }
        public string NOTES { get; set; }
        public bool? NPO_MEMBER_DISCOUNT { get; set; }
        /// <summary>
        /// SERIALNUMBER and SUPPLIER_STOCK_CODE are strings, so leading zeros and letters are kept
        /// as given.
        /// </summary>
        public string SERIALNUMBER { get; set; }
        public double? SIZE { get; set; }
        public string STATUS { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public double? TEMPLE { get; set; }
        public string WEB_ADDRESS { get; set; }
        public bool? RX { get; set; }
        public int? UVRATING { get; set; }
    }
}
