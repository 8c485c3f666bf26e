/*
 * Row for a queued barcode: barcode, description, quantity, stock ID and type, branch, an INCLUDE
 * flag, and add/edit audit data.
 */
using System;

namespace SolneLia.Models
{
    public class BARCODE_QUEUE
    {
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string DESCRIPTION { get; set; }
        public bool? INCLUDE { get; set; }
        public long? QTY { get; set; }
        public long? STOCK_ID { get; set; }
        /// <summary>
        /// STOCK_TYPE is a nullable int whose codes are not defined here.
        /// </summary>
        public int? STOCK_TYPE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
