/*
 * Carries one supplier representative with audit stamps and an optional navigation to its
 * supplier.
 */
using System;

namespace SolneLia.Models
{
    public class SupplierRepsModel
    {
        public long ID { get; set; }
        /// <summary>
        /// SUPPLIER_ID is nullable, so a rep can exist without a supplier, and then Supplier has
        /// nothing to point at.
        /// </summary>
        public long? SUPPLIER_ID { get; set; }
        public string FIRST_NAME { get; set; }
        public string SURNAME { get; set; }
        public string PHONE { get; set; }
        public string EMAIL { get; set; }
        /// <summary>
        /// RATING is a non-nullable int that reads 0 when not set.
        /// </summary>
        public int RATING { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }

        /// <summary>Navigation SupplierReps(key)/Supplier (SupplierRepsController.GetSupplier).</summary>
        public SuppliersModel Supplier { get; set; }
    }
}
