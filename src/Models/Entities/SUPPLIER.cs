/*
 * Holds a supplier's contact, address and ABN details, along with e-catalogue sell settings and
 * flags for frame, sunglass and lens catalogue handling.
 */
using System;

namespace SolneLia.Models
{
    public class SUPPLIER
    {
        public long ID { get; set; }
        public string ABN { get; set; }
        public string ADDRESS { get; set; }
        public string CONTACT { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        /// <summary>
        /// ECAT_SELL_AMOUNT is a decimal while ECAT_SELL_PERCENT is a double, so combining them
        /// needs an explicit conversion; both can be null.
        /// </summary>
        public decimal? ECAT_SELL_AMOUNT { get; set; }
        public double? ECAT_SELL_PERCENT { get; set; }
        public string FAX { get; set; }
        public string GENERAL_EMAIL { get; set; }
        public string GENERAL_WEB { get; set; }
        /// <summary>
        /// The entity classes here refer to suppliers either by SUPPLIER_IDENTIFIER strings or by
        /// SUPPLIER_ID numbers, and none of them is bound to this class by a navigation.
        /// </summary>
        public string IDENTIFIER { get; set; }
        public bool? IMPORT_FRAME_DISPLAY { get; set; }
        public bool? IMPORT_SUN_DISPLAY { get; set; }
        public string NAME { get; set; }
        public string ORDER_EMAIL { get; set; }
        public string ORDER_WEB { get; set; }
        public string POSTCODE { get; set; }
        public string STATE { get; set; }
        public string SUBURB { get; set; }
        public string TELEPHONE1 { get; set; }
        public string TELEPHONE2 { get; set; }
        public bool? UPDATE_LENS_DESCRIPTION_CATALOGUE { get; set; }
        public bool? UPDATE_LENS_SELLINC_CATALOGUE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
