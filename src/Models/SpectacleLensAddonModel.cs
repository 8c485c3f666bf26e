/*
 * Catalogue fields for one add-on, including its supplier and several external product codes, each
 * held as text.
 */
namespace SolneLia.Models
{
    /// <summary>A spectacle lens add-on with its branch values.</summary>
    public class SpectacleLensAddonModel
    {
        /// <summary>The key of the entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string ACCOUNT_BENEFITS { get; set; }
        public string ACCOUNT_DESCRIPTION { get; set; }
        public string BARCODE { get; set; }
        public BRANCH_INFO BRANCH_INFO { get; set; }
        public string CATEGORY_IDENTIFIER { get; set; }
        public string CR_SURFACING_PRODUCTCODE { get; set; }
        public string DESCRIPTION { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public bool? IS_GST { get; set; }
        /// <summary>
        /// Health fund values are strings split into SINGLE and MULTI variants, unlike the
        /// HEALTH_FUND bool on frames and solutions.
        /// </summary>
        public string MULTI_HEALTH_FUND { get; set; }
        public string NOTES { get; set; }
        public bool? NPO_MEMBER_DISCOUNT { get; set; }
        public string SINGLE_HEALTH_FUND { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        /// <summary>
        /// The VISUSTORE, CR_SURFACING and WINLINX codes are passed through as text and never
        /// checked here.
        /// </summary>
        public string VISUSTORE_COATING_TYPE { get; set; }
        public string VISUSTORE_COMMERCIAL_CODE { get; set; }
        public string WINLINX_CODE { get; set; }
    }
}
