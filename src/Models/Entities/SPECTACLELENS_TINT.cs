/*
 * Maps a spectacle lens tint catalogue row and its per-branch rows as mapped entities. The tint
 * owns a collection of SPECTACLELENS_TINT_BRANCH children, and each child points back to it
 * through SPECTACLELENS_TINTID.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class SPECTACLELENS_TINT
    {
        public SPECTACLELENS_TINT()
        {
            // Starting with an empty set lets a new tint take branch rows straight away without a
            // null check. The public setter still lets a caller replace the collection.
            SPECTACLELENS_TINT_BRANCH = new HashSet<SPECTACLELENS_TINT_BRANCH>();
        }

        public long ID { get; set; }
        public string ACCOUNT_DESCRIPTION { get; set; }
        public string BARCODE { get; set; }
        public bool? CATALOG { get; set; }
        public string CATEGORY_IDENTIFIER { get; set; }
        public string CR_SURFACING_PRODUCTCODE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string DESCRIPTION { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        /// <summary>
        /// Nullable flags like this have three states, so code that reads them must decide what
        /// null means instead of treating it as false.
        /// </summary>
        public bool? IS_GST { get; set; }
        public string MULTI_HEALTH_FUND { get; set; }
        public string NOTES { get; set; }
        public bool? NPO_MEMBER_DISCOUNT { get; set; }
        public string SINGLE_HEALTH_FUND { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public string TYPE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        public string VISUSTORE_COMMERCIAL_CODE { get; set; }
        public string WINLINX_CODE { get; set; }

        public virtual ICollection<SPECTACLELENS_TINT_BRANCH> SPECTACLELENS_TINT_BRANCH { get; set; }
    }
}
