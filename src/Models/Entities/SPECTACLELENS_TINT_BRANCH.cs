/*
 * Holds one branch's cost, sell and member prices, plus inactive and favourite flags, for a
 * spectacle lens tint. It links to its parent through the nullable SPECTACLELENS_TINTID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class SPECTACLELENS_TINT_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public decimal? COSTEX { get; set; }
        public decimal? COSTINC { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public decimal? SELLINC { get; set; }
        public string USER_EDITED { get; set; }
        public long? SPECTACLELENS_TINTID { get; set; }

        /// <summary>
        /// The attribute names SPECTACLELENS_TINTID as the key behind this navigation. Because that
        /// key is nullable, a branch row can exist with no parent tint.
        /// </summary>
        [ForeignKey(nameof(SPECTACLELENS_TINTID))]
        public virtual SPECTACLELENS_TINT SPECTACLELENS_TINT { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string USER_ADDED { get; set; }
        public decimal? MEMBER_SELLINC { get; set; }
        public bool? INACTIVE { get; set; }
        public bool? FAVOURITE { get; set; }
    }
}
