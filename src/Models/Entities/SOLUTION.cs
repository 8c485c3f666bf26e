/*
 * Maps a product to the SOLUTIONS table with its per-branch stock rows in SOLUTIONS_BRANCH. It has
 * the same shape as ITEM, minus IS_GIFT_VOUCHER and IS_VTE. Each branch row links back through its
 * required SOLUTIONSID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    /// <summary>
    /// This is needed because the table name SOLUTIONS is not the class name.
    /// </summary>
    [Table("SOLUTIONS")]
    public class SOLUTION
    {
        public SOLUTION()
        {
            // The set is empty on construction so that branch rows can be added before saving; the
            // setter can still set it to null.
            SOLUTIONS_BRANCH = new HashSet<SOLUTIONS_BRANCH>();
        }

        public long ID { get; set; }
        public string BARCODE { get; set; }
        public bool? CATALOG { get; set; }
        public string CATEGORY_IDENTIFIER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string DESCRIPTION { get; set; }
        public string EYETALK_BOOKCODE { get; set; }
        public string EYETALK_PERMID { get; set; }
        public bool? HEALTH_FUND { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public bool? IS_GST { get; set; }
        public string NOTES { get; set; }
        public bool? NPO_MEMBER_DISCOUNT { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        public string WEB_ADDRESS { get; set; }

        public virtual ICollection<SOLUTIONS_BRANCH> SOLUTIONS_BRANCH { get; set; }
    }
}
