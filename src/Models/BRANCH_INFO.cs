/*
 * Per-branch values for a stock item: costs and sell prices, stock flags, and quantities on hand,
 * on loan and to reorder. Every field is nullable, so a value left out of a request stays null and
 * can be told apart from zero or false.
 */
namespace SolneLia.Models
{
    /// <summary>The values of a stock item for one branch (a blank BRANCH_IDENTIFIER: every branch).</summary>
    public class BRANCH_INFO
    {
        public string BRANCH_IDENTIFIER { get; set; }
        public decimal? COSTINC { get; set; }
        public decimal? COSTEX { get; set; }
        public decimal? SELLINC { get; set; }
        public decimal? MEMBER_SELLINC { get; set; }
        public decimal? LISTPRICEEX { get; set; }
        public decimal? RRPINC { get; set; }
        public bool? CONSIGNMENT { get; set; }
        public bool? DISPLAY { get; set; }
        public bool? INVENTORY { get; set; }
        public bool? INACTIVE { get; set; }
        public bool? FAVOURITE { get; set; }
        /// <summary>
        /// Quantities are whole numbers held as long?, so a null quantity means the value was not
        /// supplied, not zero.
        /// </summary>
        public long? QOH { get; set; }
        public long? REORDER_LEVEL { get; set; }
        public long? REORDER_QUANTITY { get; set; }
        public long? ON_LOAN { get; set; }
        public long? DEFAULT_SELLQTY { get; set; }
    }
}
