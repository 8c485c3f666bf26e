using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.OData;
using SolneLia.Models;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Reference lists keyed by a string code, written in the code. Made with <c>new</c> by the
    /// controllers that check a value against a list; it reads no database and does not authenticate.
    /// </summary>
    public class StaticReferenceCodeController : ODataController
    {
        // Reference lists, business details and users (issue 3)

        // Patients (issue 5)
        private static readonly StaticReferenceGender[] PersonGenders =
        {
            new StaticReferenceGender { CODE = "M", NAME = "Male" },
            new StaticReferenceGender { CODE = "F", NAME = "Female" },
            new StaticReferenceGender { CODE = "O", NAME = "Other" }
        };

        // The contact methods and what each may be chosen for (PATIENT's PREF_* columns).
        private static readonly StaticReferenceContactMethod[] ContactMethods =
        {
            ContactMethod("SMS", true, true, true, true, true, false),
            ContactMethod("Email", true, true, true, true, true, false),
            ContactMethod("Letter", true, true, true, true, true, false),
            ContactMethod("Home Phone", true, true, true, true, true, true),
            ContactMethod("Office Phone", true, true, true, true, true, true),
            ContactMethod("Mobile Phone", true, true, true, true, true, true),
            ContactMethod("Exclude", true, true, true, true, true, false)
        };

        private static StaticReferenceContactMethod ContactMethod(string code, bool appointments, bool marketing, bool orderCollection, bool initialRecall, bool subsequentRecall, bool telephone)
        {
            return new StaticReferenceContactMethod
            {
                CODE = code,
                NAME = code,
                IS_APPOINTMENTS = appointments,
                IS_MARKETING = marketing,
                IS_ORDERCOLL = orderCollection,
                IS_RECALLINT = initialRecall,
                IS_RECALLSUB = subsequentRecall,
                IS_TELEPHONE = telephone
            };
        }

        public IEnumerable<StaticReferenceGender> GetPersonGender(string code)
        {
            return PersonGenders.Where(g => g.CODE == code);
        }

        public IEnumerable<StaticReferenceContactMethod> GetContactMethods(string code)
        {
            return ContactMethods.Where(m => m.CODE == code);
        }

        // Appointments, examinations, optometrists and recalls (issue 6)

        // Patient invoices and receipts (issue 7)
        private static readonly StaticReferencePaymentType[] PaymentTypes =
        {
            new StaticReferencePaymentType { CODE = "CASH", NAME = "Cash", IS_INSTITUTION_PAYMENT = false },
            new StaticReferencePaymentType { CODE = "CHEQUE", NAME = "Cheque", IS_INSTITUTION_PAYMENT = false },
            new StaticReferencePaymentType { CODE = "EFTPOS", NAME = "EFTPOS", IS_INSTITUTION_PAYMENT = false },
            new StaticReferencePaymentType { CODE = "CREDIT", NAME = "Credit Card", IS_INSTITUTION_PAYMENT = false },
            new StaticReferencePaymentType { CODE = "DEPOSIT", NAME = "Direct Deposit", IS_INSTITUTION_PAYMENT = true },
            new StaticReferencePaymentType { CODE = "HEALTHFUND", NAME = "Health Fund", IS_INSTITUTION_PAYMENT = true },
            new StaticReferencePaymentType { CODE = "MEDICARE", NAME = "Medicare", IS_INSTITUTION_PAYMENT = true },
            new StaticReferencePaymentType { CODE = "DVA", NAME = "DVA", IS_INSTITUTION_PAYMENT = true }
        };

        /// <summary>The payment type with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferencePaymentType> GetPaymentTypes(string code)
        {
            return PaymentTypes.Where(p => code != null && p.CODE == code);
        }

        // Stock items and the barcode queue (issue 8)
        private static readonly List<StaticReferenceStockItemGender> StockItemGender = new List<StaticReferenceStockItemGender>
        {
            new StaticReferenceStockItemGender { CODE = "B", NAME = "Both" },
            new StaticReferenceStockItemGender { CODE = "F", NAME = "Female" },
            new StaticReferenceStockItemGender { CODE = "M", NAME = "Male" },
            new StaticReferenceStockItemGender { CODE = "C", NAME = "Child" }
        };

        /// <summary>The gender codes of frames and sunglasses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceStockItemGender> GetStockItemGender(string code)
        {
            return StockItemGender.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceStockItemStatus> StockItemStatuses = new List<StaticReferenceStockItemStatus>
        {
            new StaticReferenceStockItemStatus { CODE = "N", NAME = "New" },
            new StaticReferenceStockItemStatus { CODE = "C", NAME = "Current" },
            new StaticReferenceStockItemStatus { CODE = "D", NAME = "Discontinued" }
        };

        /// <summary>The status codes of frames and sunglasses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceStockItemStatus> GetStockItemStatuses(string code)
        {
            return StockItemStatuses.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceSpectacleLensStockGrind> SpectacleLensStockGrind = new List<StaticReferenceSpectacleLensStockGrind>
        {
            new StaticReferenceSpectacleLensStockGrind { CODE = "S", NAME = "Stock" },
            new StaticReferenceSpectacleLensStockGrind { CODE = "G", NAME = "Grind" }
        };

        /// <summary>Whether a spectacle lens is a stock or a ground lens with this code; none for null.</summary>
        public IEnumerable<StaticReferenceSpectacleLensStockGrind> GetSpectacleLensStockGrind(string code)
        {
            return SpectacleLensStockGrind.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceSpectacleLensMaterial> SpectacleLensMaterials = new List<StaticReferenceSpectacleLensMaterial>
        {
            new StaticReferenceSpectacleLensMaterial { CODE = "G", NAME = "Glass" },
            new StaticReferenceSpectacleLensMaterial { CODE = "P", NAME = "Plastic" },
            new StaticReferenceSpectacleLensMaterial { CODE = "C", NAME = "Polycarbonate" },
            new StaticReferenceSpectacleLensMaterial { CODE = "T", NAME = "Trivex" },
            new StaticReferenceSpectacleLensMaterial { CODE = "H", NAME = "High Index" }
        };

        /// <summary>The materials of spectacle lenses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceSpectacleLensMaterial> GetSpectacleLensMaterials(string code)
        {
            return SpectacleLensMaterials.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceSpectacleLensType> SpectacleLensTypes = new List<StaticReferenceSpectacleLensType>
        {
            new StaticReferenceSpectacleLensType { CODE = "S", NAME = "Single Vision" },
            new StaticReferenceSpectacleLensType { CODE = "B", NAME = "Bifocal" },
            new StaticReferenceSpectacleLensType { CODE = "T", NAME = "Trifocal" },
            new StaticReferenceSpectacleLensType { CODE = "M", NAME = "Multifocal" },
            new StaticReferenceSpectacleLensType { CODE = "O", NAME = "Office" }
        };

        /// <summary>The types of spectacle lenses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceSpectacleLensType> GetSpectacleLensTypes(string code)
        {
            return SpectacleLensTypes.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceOptilinkLensGroup> OptilinkLensGroups = new List<StaticReferenceOptilinkLensGroup>
        {
            new StaticReferenceOptilinkLensGroup { CODE = "SV", NAME = "Single Vision" },
            new StaticReferenceOptilinkLensGroup { CODE = "BF", NAME = "Bifocal" },
            new StaticReferenceOptilinkLensGroup { CODE = "PR", NAME = "Progressive" },
            new StaticReferenceOptilinkLensGroup { CODE = "OF", NAME = "Office" }
        };

        /// <summary>The Optilink lens groups with this code; none for null.</summary>
        public IEnumerable<StaticReferenceOptilinkLensGroup> GetOptilinkLensGroups(string code)
        {
            return OptilinkLensGroups.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceResourceOperation> ResourceOperations = new List<StaticReferenceResourceOperation>
        {
            new StaticReferenceResourceOperation { CODE = "C", NAME = "Create" },
            new StaticReferenceResourceOperation { CODE = "U", NAME = "Update" },
            new StaticReferenceResourceOperation { CODE = "D", NAME = "Delete" }
        };

        /// <summary>The operations on a sub-record of a request with this code; none for null.</summary>
        public IEnumerable<StaticReferenceResourceOperation> GetResourceOperations(string code)
        {
            return ResourceOperations.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceSpectacleLensTintType> SpectacleLensTintTypes = new List<StaticReferenceSpectacleLensTintType>
        {
            new StaticReferenceSpectacleLensTintType { CODE = "S", NAME = "Solid" },
            new StaticReferenceSpectacleLensTintType { CODE = "G", NAME = "Graduated" },
            new StaticReferenceSpectacleLensTintType { CODE = "Q", NAME = "Quote" }
        };

        /// <summary>The types of spectacle lens tints with this code; none for null.</summary>
        public IEnumerable<StaticReferenceSpectacleLensTintType> GetSpectacleLensTintTypes(string code)
        {
            return SpectacleLensTintTypes.Where(r => r.CODE == code);
        }


        // Inventory arrivals, returns and purchase orders (issue 9)
        /// <summary>The purchase order status with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferencePurchaseOrderStatus> GetPurchaseOrderStatuses(string code)
        {
            return new List<StaticReferencePurchaseOrderStatus>
            {
                new StaticReferencePurchaseOrderStatus { CODE = "P", NAME = "Pending" },
                new StaticReferencePurchaseOrderStatus { CODE = "O", NAME = "Ordered" },
                new StaticReferencePurchaseOrderStatus { CODE = "R", NAME = "Received" },
                new StaticReferencePurchaseOrderStatus { CODE = "C", NAME = "Cancelled" }
            }.Where(s => code != null && s.CODE == code);
        }

        // Contact lens and spectacle lens orders and prescriptions (issue 10)
        private static readonly StaticReferenceWhenReadyNotificationType[] WhenReadyNotificationTypes =
        {
            new StaticReferenceWhenReadyNotificationType { CODE = "N", NAME = "None" },
            new StaticReferenceWhenReadyNotificationType { CODE = "S", NAME = "SMS" },
            new StaticReferenceWhenReadyNotificationType { CODE = "E", NAME = "Email" },
            new StaticReferenceWhenReadyNotificationType { CODE = "P", NAME = "Phone" },
            new StaticReferenceWhenReadyNotificationType { CODE = "L", NAME = "Letter" }
        };

        /// <summary>The when-ready notification type with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceWhenReadyNotificationType> GetWhenReadyNotificationTypes(string code)
        {
            return WhenReadyNotificationTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceWarrantyType[] WarrantyTypes =
        {
            new StaticReferenceWarrantyType { CODE = "N", NAME = "None" },
            new StaticReferenceWarrantyType { CODE = "M", NAME = "Manufacturer" },
            new StaticReferenceWarrantyType { CODE = "P", NAME = "Practice" }
        };

        /// <summary>The warranty type with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceWarrantyType> GetWarrantyTypes(string code)
        {
            return WarrantyTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceContactLensOrderType[] ContactLensOrderTypes =
        {
            new StaticReferenceContactLensOrderType { CODE = "D", NAME = "Distance" },
            new StaticReferenceContactLensOrderType { CODE = "N", NAME = "Near" },
            new StaticReferenceContactLensOrderType { CODE = "H", NAME = "High add" },
            new StaticReferenceContactLensOrderType { CODE = "M", NAME = "Medium add" },
            new StaticReferenceContactLensOrderType { CODE = "L", NAME = "Low add" }
        };

        /// <summary>The contact lens order type (DNHML) with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceContactLensOrderType> GetContactLensOrderTypes(string code)
        {
            return ContactLensOrderTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceContactLensMono[] ContactLensMono =
        {
            new StaticReferenceContactLensMono { CODE = "D", NAME = "Distance" },
            new StaticReferenceContactLensMono { CODE = "N", NAME = "Near" }
        };

        /// <summary>The contact lens monovision eye use with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceContactLensMono> GetContactLensMono(string code)
        {
            return ContactLensMono.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceSpectacleLensDab[] SpectacleLensDab =
        {
            new StaticReferenceSpectacleLensDab { CODE = "D", NAME = "Distance" },
            new StaticReferenceSpectacleLensDab { CODE = "A", NAME = "Add" },
            new StaticReferenceSpectacleLensDab { CODE = "B", NAME = "Both" }
        };

        /// <summary>The spectacle lens distance, add or both with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceSpectacleLensDab> GetSpectacleLensDab(string code)
        {
            return SpectacleLensDab.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceSpectacleLensLabInhouse[] SpectacleLensLabInhouse =
        {
            new StaticReferenceSpectacleLensLabInhouse { CODE = "L", NAME = "Lab" },
            new StaticReferenceSpectacleLensLabInhouse { CODE = "I", NAME = "In-house" }
        };

        /// <summary>The tint done by the lab or in-house with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceSpectacleLensLabInhouse> GetSpectacleLensLabInhouse(string code)
        {
            return SpectacleLensLabInhouse.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceSpectacleLensOrderType[] SpectacleLensOrderTypes =
        {
            new StaticReferenceSpectacleLensOrderType { CODE = "S", NAME = "Single vision" },
            new StaticReferenceSpectacleLensOrderType { CODE = "B", NAME = "Bifocal" },
            new StaticReferenceSpectacleLensOrderType { CODE = "M", NAME = "Multifocal" },
            new StaticReferenceSpectacleLensOrderType { CODE = "O", NAME = "Office" }
        };

        /// <summary>The spectacle lens order type with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceSpectacleLensOrderType> GetSpectacleLensOrderTypes(string code)
        {
            return SpectacleLensOrderTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceSpectacleLensFitUncut[] SpectacleLensFitUncut =
        {
            new StaticReferenceSpectacleLensFitUncut { CODE = "F", NAME = "Fit" },
            new StaticReferenceSpectacleLensFitUncut { CODE = "U", NAME = "Uncut" }
        };

        /// <summary>The fitted or uncut lens with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceSpectacleLensFitUncut> GetSpectacleLensFitUncut(string code)
        {
            return SpectacleLensFitUncut.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceEyeSelection[] EyeSelections =
        {
            new StaticReferenceEyeSelection { CODE = "N", NAME = "None" },
            new StaticReferenceEyeSelection { CODE = "L", NAME = "Left" },
            new StaticReferenceEyeSelection { CODE = "R", NAME = "Right" }
        };

        /// <summary>The eye selection with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceEyeSelection> GetEyeSelections(string code)
        {
            return EyeSelections.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceHPrismType[] HPrismTypes =
        {
            new StaticReferenceHPrismType { CODE = "IN", NAME = "In" },
            new StaticReferenceHPrismType { CODE = "OUT", NAME = "Out" }
        };

        /// <summary>The horizontal prism base with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceHPrismType> GetHPrismTypes(string code)
        {
            return HPrismTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceVPrismType[] VPrismTypes =
        {
            new StaticReferenceVPrismType { CODE = "UP", NAME = "Up" },
            new StaticReferenceVPrismType { CODE = "DOWN", NAME = "Down" }
        };

        /// <summary>The vertical prism base with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceVPrismType> GetVPrismTypes(string code)
        {
            return VPrismTypes.Where(t => code != null && t.CODE == code);
        }
    }
}
