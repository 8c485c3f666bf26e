/*
 * Shapes a frame brand for the FrameBrands API with its supplier reference, download flag, audit
 * fields and a Supplier navigation.
 */
using System;

namespace SolneLia.Models
{
    public class FrameBrandsModel
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public long? SUPPLIER_ID { get; set; }
        /// <summary>
        /// DOWNLOAD is a plain bool, so a value that is never set reads as false.
        /// </summary>
        public bool DOWNLOAD { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }

        /// <summary>Navigation FrameBrands(key)/Supplier (FrameBrandsController.GetSupplier).</summary>
        public SuppliersModel Supplier { get; set; }
    }
}
