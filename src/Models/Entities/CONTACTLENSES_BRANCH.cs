/*
 * Per-branch row for a contact lens. It holds QOH, cost and price amounts, an INVENTORY flag and
 * edit audit data, and is tied to its lens by CONTACTLENSESID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class CONTACTLENSES_BRANCH
    {
        public long ID { get; set; }
        /// <summary>
        /// Non-nullable, and named by the ForeignKey attribute below as the key for CONTACTLENS.
        /// </summary>
        public long CONTACTLENSESID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public long? QOH { get; set; }
        public decimal? COSTEX { get; set; }
        public decimal? COSTINC { get; set; }
        public decimal? LISTPRICEEX { get; set; }
        public decimal? SELLINC { get; set; }
        public bool? INVENTORY { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_EDITED { get; set; }

        [ForeignKey(nameof(CONTACTLENSESID))]
        public virtual CONTACTLENS CONTACTLENS { get; set; }
    }
}
