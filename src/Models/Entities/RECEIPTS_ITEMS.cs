/*
 * Maps one payment line of a receipt, linked by RECEIPT_ID. It holds the payment type and
 * description, amount, cash-out, change, rounding, cheque and bank details, a split of tax and
 * amounts, and export, banking and processing flags.
 */
using System;

namespace SolneLia.Models
{
    public class RECEIPTS_ITEMS
    {
        public long ID { get; set; }
        public string ACCOUNT_NO { get; set; }
        public decimal? AMOUNT { get; set; }
        public string BSB { get; set; }
        public decimal? CASHOUT { get; set; }
        public decimal? CHANGE { get; set; }
        public string CHEQUE_NO { get; set; }
        /// <summary>
        /// The CONS_ and DISP_ amounts each carry their own banked flag and tax column, so the two
        /// portions of one line can be marked banked independently.
        /// </summary>
        public decimal? CONS_AMOUNT { get; set; }
        public bool? CONS_BANKED { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public decimal? DISP_AMOUNT { get; set; }
        public bool? DISP_BANKED { get; set; }
        public string DRAWER { get; set; }
        public bool? EXPORTED { get; set; }
        public bool? EXPORTED_C { get; set; }
        public bool? EXPORTED_D { get; set; }
        public decimal? GST { get; set; }
        public decimal? GST_CONS { get; set; }
        public decimal? GST_DISP { get; set; }
        public string PAYMENT_DESCRIPTION { get; set; }
        public string PAYMENT_TYPE { get; set; }
        public long? RECEIPT_ID { get; set; }
        public decimal? ROUNDING { get; set; }
        public bool? TYRO_PROCESSED { get; set; }
        public string USER_ADDED { get; set; }
    }
}
