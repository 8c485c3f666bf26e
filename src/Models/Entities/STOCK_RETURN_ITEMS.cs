/*
 * Represents one returned line: the stock item, quantity, cost, list and sell prices ex GST, GST
 * and export flags. It links to its return through the nullable STOCK_RETURNID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    public class STOCK_RETURN_ITEMS
    {
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public decimal? COSTEX { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string DESCRIPTION { get; set; }
        public bool? EQ_CREDIT_APPLIED { get; set; }
        public bool? EXPORTED { get; set; }
        public bool? EXPORTED_C { get; set; }
        public bool? EXPORTED_D { get; set; }
        public decimal? EXTENDEDEX { get; set; }
        public decimal? GST { get; set; }
        public bool? IS_GST { get; set; }
        public decimal? LIST_PRICEEX { get; set; }
        public long? QTY { get; set; }
        public decimal? SELL_PRICEEX { get; set; }
        public long? STOCK_ID { get; set; }
        /// <summary>
        /// STOCK_TYPE is a double? here, while the arrival items and catalogue classes hold it as
        /// int?, so comparisons or joins across them need a conversion.
        /// </summary>
        public double? STOCK_TYPE { get; set; }
        public string USER_ADDED { get; set; }
        public long? STOCK_RETURNID { get; set; }

        [ForeignKey(nameof(STOCK_RETURNID))]
        public virtual STOCK_RETURN STOCK_RETURN { get; set; }
    }
}
