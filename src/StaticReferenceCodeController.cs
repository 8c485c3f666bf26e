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
        // Patients
        private static readonly StaticReferenceCode[] PersonGenders =
        {
            new StaticReferenceCode { CODE = "M", NAME = "Male" },
            new StaticReferenceCode { CODE = "F", NAME = "Female" },
            new StaticReferenceCode { CODE = "O", NAME = "Other" }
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

        public IEnumerable<StaticReferenceCode> GetPersonGender(string code)
        {
            return PersonGenders.Where(g => g.CODE == code);
        }

        public IEnumerable<StaticReferenceContactMethod> GetContactMethods(string code)
        {
            return ContactMethods.Where(m => m.CODE == code);
        }

        // Patient invoices and receipts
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

        // Stock items and the barcode queue
        private static readonly List<StaticReferenceCode> StockItemGender = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "B", NAME = "Both" },
            new StaticReferenceCode { CODE = "F", NAME = "Female" },
            new StaticReferenceCode { CODE = "M", NAME = "Male" },
            new StaticReferenceCode { CODE = "C", NAME = "Child" }
        };

        /// <summary>The gender codes of frames and sunglasses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetStockItemGender(string code)
        {
            return StockItemGender.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceCode> StockItemStatuses = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "N", NAME = "New" },
            new StaticReferenceCode { CODE = "C", NAME = "Current" },
            new StaticReferenceCode { CODE = "D", NAME = "Discontinued" }
        };

        /// <summary>The status codes of frames and sunglasses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetStockItemStatuses(string code)
        {
            return StockItemStatuses.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceCode> SpectacleLensStockGrind = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "S", NAME = "Stock" },
            new StaticReferenceCode { CODE = "G", NAME = "Grind" }
        };

        /// <summary>Whether a spectacle lens is a stock or a ground lens with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensStockGrind(string code)
        {
            return SpectacleLensStockGrind.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceCode> SpectacleLensMaterials = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "G", NAME = "Glass" },
            new StaticReferenceCode { CODE = "P", NAME = "Plastic" },
            new StaticReferenceCode { CODE = "C", NAME = "Polycarbonate" },
            new StaticReferenceCode { CODE = "T", NAME = "Trivex" },
            new StaticReferenceCode { CODE = "H", NAME = "High Index" }
        };

        /// <summary>The materials of spectacle lenses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensMaterials(string code)
        {
            return SpectacleLensMaterials.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceCode> SpectacleLensTypes = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "S", NAME = "Single Vision" },
            new StaticReferenceCode { CODE = "B", NAME = "Bifocal" },
            new StaticReferenceCode { CODE = "T", NAME = "Trifocal" },
            new StaticReferenceCode { CODE = "M", NAME = "Multifocal" },
            new StaticReferenceCode { CODE = "O", NAME = "Office" }
        };

        /// <summary>The types of spectacle lenses with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensTypes(string code)
        {
            return SpectacleLensTypes.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceCode> OptilinkLensGroups = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "SV", NAME = "Single Vision" },
            new StaticReferenceCode { CODE = "BF", NAME = "Bifocal" },
            new StaticReferenceCode { CODE = "PR", NAME = "Progressive" },
            new StaticReferenceCode { CODE = "OF", NAME = "Office" }
        };

        /// <summary>The Optilink lens groups with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetOptilinkLensGroups(string code)
        {
            return OptilinkLensGroups.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceCode> ResourceOperations = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "C", NAME = "Create" },
            new StaticReferenceCode { CODE = "U", NAME = "Update" },
            new StaticReferenceCode { CODE = "D", NAME = "Delete" }
        };

        /// <summary>The operations on a sub-record of a request with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetResourceOperations(string code)
        {
            return ResourceOperations.Where(r => r.CODE == code);
        }

        private static readonly List<StaticReferenceCode> SpectacleLensTintTypes = new List<StaticReferenceCode>
        {
            new StaticReferenceCode { CODE = "S", NAME = "Solid" },
            new StaticReferenceCode { CODE = "G", NAME = "Graduated" },
            new StaticReferenceCode { CODE = "Q", NAME = "Quote" }
        };

        /// <summary>The types of spectacle lens tints with this code; none for null.</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensTintTypes(string code)
        {
            return SpectacleLensTintTypes.Where(r => r.CODE == code);
        }


        // Inventory arrivals, returns and purchase orders
        /// <summary>The purchase order status with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetPurchaseOrderStatuses(string code)
        {
            return new List<StaticReferenceCode>
            {
                new StaticReferenceCode { CODE = "P", NAME = "Pending" },
                new StaticReferenceCode { CODE = "O", NAME = "Ordered" },
                new StaticReferenceCode { CODE = "R", NAME = "Received" },
                new StaticReferenceCode { CODE = "C", NAME = "Cancelled" }
            }.Where(s => code != null && s.CODE == code);
        }

        // Contact lens and spectacle lens orders and prescriptions
        private static readonly StaticReferenceCode[] WhenReadyNotificationTypes =
        {
            new StaticReferenceCode { CODE = "N", NAME = "None" },
            new StaticReferenceCode { CODE = "S", NAME = "SMS" },
            new StaticReferenceCode { CODE = "E", NAME = "Email" },
            new StaticReferenceCode { CODE = "P", NAME = "Phone" },
            new StaticReferenceCode { CODE = "L", NAME = "Letter" }
        };

        /// <summary>The when-ready notification type with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetWhenReadyNotificationTypes(string code)
        {
            return WhenReadyNotificationTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] WarrantyTypes =
        {
            new StaticReferenceCode { CODE = "N", NAME = "None" },
            new StaticReferenceCode { CODE = "M", NAME = "Manufacturer" },
            new StaticReferenceCode { CODE = "P", NAME = "Practice" }
        };

        /// <summary>The warranty type with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetWarrantyTypes(string code)
        {
            return WarrantyTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] ContactLensOrderTypes =
        {
            new StaticReferenceCode { CODE = "D", NAME = "Distance" },
            new StaticReferenceCode { CODE = "N", NAME = "Near" },
            new StaticReferenceCode { CODE = "H", NAME = "High add" },
            new StaticReferenceCode { CODE = "M", NAME = "Medium add" },
            new StaticReferenceCode { CODE = "L", NAME = "Low add" }
        };

        /// <summary>The contact lens order type (DNHML) with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetContactLensOrderTypes(string code)
        {
            return ContactLensOrderTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] ContactLensMono =
        {
            new StaticReferenceCode { CODE = "D", NAME = "Distance" },
            new StaticReferenceCode { CODE = "N", NAME = "Near" }
        };

        /// <summary>The contact lens monovision eye use with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetContactLensMono(string code)
        {
            return ContactLensMono.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] SpectacleLensDab =
        {
            new StaticReferenceCode { CODE = "D", NAME = "Distance" },
            new StaticReferenceCode { CODE = "A", NAME = "Add" },
            new StaticReferenceCode { CODE = "B", NAME = "Both" }
        };

        /// <summary>The spectacle lens distance, add or both with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensDab(string code)
        {
            return SpectacleLensDab.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] SpectacleLensLabInhouse =
        {
            new StaticReferenceCode { CODE = "L", NAME = "Lab" },
            new StaticReferenceCode { CODE = "I", NAME = "In-house" }
        };

        /// <summary>The tint done by the lab or in-house with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensLabInhouse(string code)
        {
            return SpectacleLensLabInhouse.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] SpectacleLensOrderTypes =
        {
            new StaticReferenceCode { CODE = "S", NAME = "Single vision" },
            new StaticReferenceCode { CODE = "B", NAME = "Bifocal" },
            new StaticReferenceCode { CODE = "M", NAME = "Multifocal" },
            new StaticReferenceCode { CODE = "O", NAME = "Office" }
        };

        /// <summary>The spectacle lens order type with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensOrderTypes(string code)
        {
            return SpectacleLensOrderTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] SpectacleLensFitUncut =
        {
            new StaticReferenceCode { CODE = "F", NAME = "Fit" },
            new StaticReferenceCode { CODE = "U", NAME = "Uncut" }
        };

        /// <summary>The fitted or uncut lens with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetSpectacleLensFitUncut(string code)
        {
            return SpectacleLensFitUncut.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] EyeSelections =
        {
            new StaticReferenceCode { CODE = "N", NAME = "None" },
            new StaticReferenceCode { CODE = "L", NAME = "Left" },
            new StaticReferenceCode { CODE = "R", NAME = "Right" }
        };

        /// <summary>The eye selection with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetEyeSelections(string code)
        {
            return EyeSelections.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] HPrismTypes =
        {
            new StaticReferenceCode { CODE = "IN", NAME = "In" },
            new StaticReferenceCode { CODE = "OUT", NAME = "Out" }
        };

        /// <summary>The horizontal prism base with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetHPrismTypes(string code)
        {
            return HPrismTypes.Where(t => code != null && t.CODE == code);
        }

        private static readonly StaticReferenceCode[] VPrismTypes =
        {
            new StaticReferenceCode { CODE = "UP", NAME = "Up" },
            new StaticReferenceCode { CODE = "DOWN", NAME = "Down" }
        };

        /// <summary>The vertical prism base with the given code (none for a null code).</summary>
        public IEnumerable<StaticReferenceCode> GetVPrismTypes(string code)
        {
            return VPrismTypes.Where(t => code != null && t.CODE == code);
        }
    }
}
