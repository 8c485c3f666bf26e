/*
 * Carries one supplier with its contact fields, audit stamps and three navigation collections: its
 * reps, frame brands and contact lens brands. The collections are interfaces with no initializer,
 * so each stays null unless the code that fills the model assigns it. Readers must therefore tell
 * null apart from empty.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class SuppliersModel
    {
        /// <summary>
        /// The fields from IDENTIFIER to ORDER_WEB match SupplierModel's one for one. A new contact
        /// field added to one class is absent from the other until added there too.
        /// </summary>
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string NAME { get; set; }
        public string ABN { get; set; }
        public string ADDRESS { get; set; }
        public string SUBURB { get; set; }
        public string STATE { get; set; }
        public string POSTCODE { get; set; }
        public string CONTACT { get; set; }
        public string TELEPHONE1 { get; set; }
        public string TELEPHONE2 { get; set; }
        public string FAX { get; set; }
        public string GENERAL_EMAIL { get; set; }
        public string GENERAL_WEB { get; set; }
        public string ORDER_EMAIL { get; set; }
        public string ORDER_WEB { get; set; }
        /// <summary>
        /// The dates are nullable and the user fields are free strings, so none of the four audit
        /// values is certain to be filled.
        /// </summary>
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }

        /// <summary>Navigation Suppliers(key)/SupplierReps (SuppliersController.GetSupplierReps).</summary>
        public ICollection<SupplierRepsModel> SupplierReps { get; set; }
        /// <summary>Navigation Suppliers(key)/FrameBrands (SuppliersController.GetFrameBrands).</summary>
        public ICollection<FrameBrandsModel> FrameBrands { get; set; }
        /// <summary>Navigation Suppliers(key)/ContactLensBrands (SuppliersController.GetContactLensBrands).</summary>
        public ICollection<ContactLensBrandsModel> ContactLensBrands { get; set; }
    }
}
