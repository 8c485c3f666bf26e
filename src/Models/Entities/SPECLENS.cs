/*
 * Maps a spectacle lens product to the SPECLENSES table: optical ranges, material, lens type,
 * health fund codes, lab days, and many supplier and lab ordering codes. It owns two child
 * collections: per-branch stock in SPECLENSES_BRANCH and add-on amounts in SPECLENSADDONS. Both
 * child types point back through a SPECLENSESID column, which is required on branch rows and
 * optional on add-ons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    /// <summary>
    /// The class name SPECLENS differs from the table name SPECLENSES, so the table name is set
    /// here.
    /// </summary>
    [Table("SPECLENSES")]
    public class SPECLENS
    {
        public SPECLENS()
        {
            // Both collections start empty so children can be added to an unsaved lens. Each
            // collection pairs with its child's SPECLENS navigation, since each child type has
            // only one.
            SPECLENSES_BRANCH = new HashSet<SPECLENSES_BRANCH>();
            SPECLENSADDONS = new HashSet<SPECLENSADDON>();
        }

        public long ID { get; set; }
        public string ACCOUNT_DESCRIPTION1 { get; set; }
        public string BARCODE { get; set; }
        public decimal? BASE_CURVE { get; set; }
        public bool? CATALOG { get; set; }
        public string CATEGORY_IDENTIFIER { get; set; }
        public string CR_SURFACING_COAT1CODE { get; set; }
        public string CR_SURFACING_COAT2CODE { get; set; }
        public string CR_SURFACING_PRODUCTCODE { get; set; }
        public string CR_SURFACING_TINTCODE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string DESCRIPTION { get; set; }
        public decimal? DIAMETER { get; set; }
        /// <summary>
        /// LOWEST_SPH and HIGHEST_SPH are separate nullable bounds. Nothing here checks that the
        /// lowest is not above the highest, and a range test against a null bound is false.
        /// </summary>
        public decimal? HIGHEST_SPH { get; set; }
        public string HOYACOAT { get; set; }
        public string HOYACODE { get; set; }
        public string HOYATINT { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public bool? IS_GST { get; set; }
        public string LENSTYPE { get; set; }
        public decimal? LOWEST_SPH { get; set; }
        public string MATERIAL { get; set; }
        public decimal? MAX_CYL { get; set; }
        /// <summary>
        /// The health fund codes are strings that match the same-named columns on SPECLENSADDON and
        /// SPECTACLELENS_ADDON.
        /// </summary>
        public string MULTI_HEALTH_FUND { get; set; }
        public long? NODAYSATLAB { get; set; }
        public string NOTES { get; set; }
        public bool? NPO_MEMBER_DISCOUNT { get; set; }
        public string OPTILINKCODE { get; set; }
        public string OPTILINKGROUP { get; set; }
        public bool? POLARISED { get; set; }
        public decimal? REFACTIVE_INDEX { get; set; }
        public string RXOFFICECODE { get; set; }
        public decimal? SEG_SIZE { get; set; }
        public string SHAMIRCODE { get; set; }
        public string SINGLE_HEALTH_FUND { get; set; }
        public string STOCKGRIND { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public string SWISSCOAT_COAT1CODE { get; set; }
        public string SWISSCOAT_COAT2CODE { get; set; }
        public string SWISSCOAT_LENSCODE { get; set; }
        public string SWISSCOAT_TINTCODE { get; set; }
        public bool? TRANSITIONS { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        public string VISUSTORE_COMMERCIAL_CODE { get; set; }
        public string WEB_ADDRESS { get; set; }
        public string WINFITCODE { get; set; }
        public string WINLINX_ADD_CODE { get; set; }
        public string WINLINX_CODE { get; set; }

        public virtual ICollection<SPECLENSES_BRANCH> SPECLENSES_BRANCH { get; set; }
        public virtual ICollection<SPECLENSADDON> SPECLENSADDONS { get; set; }
    }
}
