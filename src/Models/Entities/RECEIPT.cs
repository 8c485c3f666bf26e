/*
 * Maps one receipt header for a patient and branch. It holds due, paid, payable, change and
 * rounding amounts, tax totals, export and banking flags, and a set of per-category totals.
 * Payment lines are RECEIPTS_ITEMS rows that point here by RECEIPT_ID; there is no navigation in
 * either direction.
 */
using System;

namespace SolneLia.Models
{
    public class RECEIPT
    {
        public long ID { get; set; }
        public bool? AFTERPAY_REFUNDED { get; set; }
        public bool? BANKED { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public decimal? CHANGE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        /// <summary>
        /// All amounts are decimal?. The + operator gives null when either side is null, so TOT_FRM
        /// 10 + TOT_SOL null is null, whereas LINQ Sum over the same two values gives 10 because it
        /// skips nulls.
        /// </summary>
        public decimal? DUE { get; set; }
        public bool? EXPORTED { get; set; }
        /// <summary>
        /// The three export flags EXPORTED, EXPORTED_C and EXPORTED_D are stored side by side,
        /// matching the same three on RECEIPTS_ITEMS.
        /// </summary>
        public bool? EXPORTED_C { get; set; }
        public bool? EXPORTED_D { get; set; }
        public decimal? GST_CONS { get; set; }
        public decimal? GST_DISP { get; set; }
        public decimal? GST_TOTAL { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public long? INSTITUTION_PAYMENT_ID { get; set; }
        public decimal? PAID { get; set; }
        public long? PATIENT_ID { get; set; }
        public decimal? PAYABLE { get; set; }
        public bool? PREPAYMENT { get; set; }
        public decimal? PREPAYMENT_USED { get; set; }
        public DateTime? RECEIPT_DATE { get; set; }
        public decimal? ROUNDING { get; set; }
        /// <summary>
        /// The totals come in triples: a base column, an _EXGST column and an _INCGST column.
        /// Nothing in this class computes or checks them, so their consistency depends on the code
        /// that writes them.
        /// </summary>
        public decimal? TOT_CLE { get; set; }
        public decimal? TOT_CLE_EXGST { get; set; }
        public decimal? TOT_CLE_INCGST { get; set; }
        public decimal? TOT_CLT { get; set; }
        public decimal? TOT_CLT_EXGST { get; set; }
        public decimal? TOT_CLT_INCGST { get; set; }
        public decimal? TOT_CON { get; set; }
        public decimal? TOT_CON_EXGST { get; set; }
        public decimal? TOT_CON_INCGST { get; set; }
        public decimal? TOT_FRM { get; set; }
        public decimal? TOT_FRM_EXGST { get; set; }
        public decimal? TOT_FRM_INCGST { get; set; }
        public decimal? TOT_OTH { get; set; }
        public decimal? TOT_OTH_EXGST { get; set; }
        public decimal? TOT_OTH_INCGST { get; set; }
        public decimal? TOT_SLA { get; set; }
        public decimal? TOT_SLA_EXGST { get; set; }
        public decimal? TOT_SLA_INCGST { get; set; }
        public decimal? TOT_SLE { get; set; }
        public decimal? TOT_SLE_EXGST { get; set; }
        public decimal? TOT_SLE_INCGST { get; set; }
        public decimal? TOT_SLT { get; set; }
        public decimal? TOT_SLT_EXGST { get; set; }
        public decimal? TOT_SLT_INCGST { get; set; }
        public decimal? TOT_SOL { get; set; }
        public decimal? TOT_SOL_EXGST { get; set; }
        public decimal? TOT_SOL_INCGST { get; set; }
        public decimal? TOT_SUN { get; set; }
        public decimal? TOT_SUN_EXGST { get; set; }
        public decimal? TOT_SUN_INCGST { get; set; }
        public int? TYPE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_IDENTIFIER { get; set; }
        public bool? WAS_CASHSALE { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
