/*
 * Maps a frame product: brand, model, colour, material, construction, sizes and supplier codes,
 * with per-branch stock in SPECFRAME_BRANCH linked back by SPECFRAMEID. It has no Table attribute,
 * so its table name comes from the context's conventions.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class SPECFRAME
    {
        public SPECFRAME()
        {
            // The set is created empty so that branch rows can be added before the frame is saved.
            SPECFRAME_BRANCH = new HashSet<SPECFRAME_BRANCH>();
        }

        public long ID { get; set; }
        public string ACCOUNT_DESCRIPTION { get; set; }
        public string BARCODE { get; set; }
        public string BRAND_IDENTIFIER { get; set; }
        /// <summary>
        /// The measurements BRIDGE, DEPTH, DIAG, SIZE and TEMPLE are double?, unlike the decimal?
        /// lens dimensions on SPECLENS.
        /// </summary>
        public double? BRIDGE { get; set; }
        public bool? CATALOG { get; set; }
        public string CATEGORY_IDENTIFIER { get; set; }
        public string COLOUR_CODE { get; set; }
        public string COLOUR_DESCRIPTION { get; set; }
        public string CONSTRUCTION_IDENTIFIER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public double? DEPTH { get; set; }
        public string DESCRIPTION { get; set; }
        public double? DIAG { get; set; }
        public string GENDER_CODE { get; set; }
        public bool? HEALTH_FUND { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public bool? IS_GST { get; set; }
        public string MATERIAL_IDENTIFIER { get; set; }
        public string MODEL { get; set; }
        public string NOTES { get; set; }
        public bool? NPO_MEMBER_DISCOUNT { get; set; }
        public string SERIALNUMBER { get; set; }
        public double? SIZE { get; set; }
        public string STATUS { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public double? TEMPLE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        public string WEB_ADDRESS { get; set; }

        /// <summary>
        /// This is typed as HashSet rather than ICollection, so any value assigned here must be a
        /// HashSet.
        /// </summary>
        public virtual HashSet<SPECFRAME_BRANCH> SPECFRAME_BRANCH { get; set; }
    }
}
