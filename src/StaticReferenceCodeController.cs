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

        // Inventory arrivals, returns and purchase orders (issue 9)

        // Contact lens and spectacle lens orders and prescriptions (issue 10)
    }
}
