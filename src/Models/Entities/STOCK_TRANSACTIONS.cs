/*
 * Logs a stock movement for an item at a branch and location, keeping the quantity on hand as
 * CURRENT_QOH. It has only added-by audit fields, with no edit fields and no navigations.
 */
using System;

namespace SolneLia.Models
{
    public class STOCK_TRANSACTIONS
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public long? CURRENT_QOH { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string DESCRIPTION { get; set; }
        public string ITEM_CODE { get; set; }
        public string LOCATION { get; set; }
        public long? LOCATION_ID { get; set; }
        public long? STOCKID { get; set; }
        public int? STOCK_TYPE { get; set; }
        public string TYPE { get; set; }
        public string USER_ADDED { get; set; }
    }
}
