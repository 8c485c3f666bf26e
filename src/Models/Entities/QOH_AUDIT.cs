/*
 * Records a quantity change for a stock item at a branch as PRE_QOH, QTY and POST_QOH, with the
 * item's identifying details copied as text rather than linked.
 */
using System;

namespace SolneLia.Models
{
    public class QOH_AUDIT
    {
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public bool? CONSIGNMENT { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public bool? DISPLAY { get; set; }
        public string INVENTORY_DESCRIPTION { get; set; }
        public long? INVENTORY_TYPE { get; set; }
        /// <summary>
        /// POST_QOH is not checked against the other two columns here, and if either side is null,
        /// PRE_QOH + QTY evaluates to null.
        /// </summary>
        public long? POST_QOH { get; set; }
        public long? PRE_QOH { get; set; }
        public long? QTY { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public long? TYPE { get; set; }
        public string USER_ADDED { get; set; }
    }
}
