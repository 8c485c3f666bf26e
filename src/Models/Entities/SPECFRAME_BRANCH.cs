/*
 * Holds one branch's cost, price, stock, loan count and reorder values for a SPECFRAME, tied to it
 * by the required SPECFRAMEID key.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class SPECFRAME_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public bool? CONSIGNMENT { get; set; }
        public decimal? COSTEX { get; set; }
        public decimal? COSTINC { get; set; }
        public bool? COUNTED { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public bool? DISPLAY { get; set; }
        public bool? FAVOURITE { get; set; }
        public bool? INVENTORY { get; set; }
        public decimal? LISTPRICEEX { get; set; }
        public decimal? MEMBER_SELLINC { get; set; }
        /// <summary>
        /// ON_LOAN is a count kept separately from QOH, and nothing here subtracts one from the
        /// other.
        /// </summary>
        public long? ON_LOAN { get; set; }
        public long? QOH { get; set; }
        public long? REORDER_LEVEL { get; set; }
        public long? REORDER_QUANTITY { get; set; }
        public decimal? RRPINC { get; set; }
        public decimal? SELLINC { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        /// <summary>
        /// This key is non-nullable, so each row needs a frame; the ForeignKey attribute below
        /// names it as the key behind the SPECFRAME navigation.
        /// </summary>
        public long SPECFRAMEID { get; set; }

        [ForeignKey(nameof(SPECFRAMEID))]
        public virtual SPECFRAME SPECFRAME { get; set; }
    }
}
