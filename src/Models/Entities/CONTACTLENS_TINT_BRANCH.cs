/*
 * Per-branch cost and sell values for a tint, with a member sell price, favourite and inactive
 * flags, and add/edit audit data. Each row is tied to its tint by CONTACTLENS_TINTID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class CONTACTLENS_TINT_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public decimal? COSTEX { get; set; }
        public decimal? COSTINC { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public bool? FAVOURITE { get; set; }
        public bool? INACTIVE { get; set; }
        public decimal? MEMBER_SELLINC { get; set; }
        public decimal? SELLINC { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        /// <summary>
        /// Nullable, unlike CONTACTLENSES_BRANCH.CONTACTLENSESID, so a branch row may exist without
        /// a tint.
        /// </summary>
        public long? CONTACTLENS_TINTID { get; set; }

        [ForeignKey(nameof(CONTACTLENS_TINTID))]
        public virtual CONTACTLENS_TINT CONTACTLENS_TINT { get; set; }
    }
}
