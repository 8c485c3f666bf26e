/*
 * Stores an add-on amount and health fund codes for a lens, linked by a nullable SPECLENSESID, so
 * an add-on may exist without a lens.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class SPECLENSADDON
    {
        public long ID { get; set; }
        public decimal? AMOUNT { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string MULTI_HEALTH_FUND { get; set; }
        public string SINGLE_HEALTH_FUND { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        /// <summary>
        /// This has the same column name as on SPECLENSES_BRANCH, but it is nullable here, which
        /// makes the link optional.
        /// </summary>
        public long? SPECLENSESID { get; set; }

        [ForeignKey(nameof(SPECLENSESID))]
        public virtual SPECLENS SPECLENS { get; set; }
    }
}
