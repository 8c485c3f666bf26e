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

        // Appointments, examinations, optometrists and recalls (issue 6)

        private static readonly List<StaticReferenceContactMethod> ContactMethods = new List<StaticReferenceContactMethod>
        {
            new StaticReferenceContactMethod { NAME = "SMS", IS_APPOINTMENTS = true, IS_MARKETING = true, IS_ORDERCOLL = true, IS_RECALLINT = true, IS_RECALLSUB = true },
            new StaticReferenceContactMethod { NAME = "Email", IS_APPOINTMENTS = true, IS_MARKETING = true, IS_ORDERCOLL = true, IS_RECALLINT = true, IS_RECALLSUB = true },
            new StaticReferenceContactMethod { NAME = "Letter", IS_APPOINTMENTS = true, IS_MARKETING = true, IS_ORDERCOLL = true, IS_RECALLINT = true, IS_RECALLSUB = true },
            new StaticReferenceContactMethod { NAME = "Home Phone", IS_APPOINTMENTS = true, IS_ORDERCOLL = true, IS_RECALLINT = true, IS_RECALLSUB = true, IS_TELEPHONE = true },
            new StaticReferenceContactMethod { NAME = "Office Phone", IS_APPOINTMENTS = true, IS_ORDERCOLL = true, IS_RECALLINT = true, IS_RECALLSUB = true, IS_TELEPHONE = true },
            new StaticReferenceContactMethod { NAME = "Mobile Phone", IS_TELEPHONE = true },
            new StaticReferenceContactMethod { NAME = "Exclude", IS_APPOINTMENTS = true, IS_MARKETING = true, IS_ORDERCOLL = true, IS_RECALLINT = true, IS_RECALLSUB = true }
        };

        /// <summary>The contact method named <paramref name="code"/> (none for null or an unknown name).</summary>
        public IEnumerable<StaticReferenceContactMethod> GetContactMethods(string code)
        {
            return ContactMethods.Where(m => m.NAME == code);
        }

        // Patient invoices and receipts (issue 7)

        // Stock items and the barcode queue (issue 8)

        // Inventory arrivals, returns and purchase orders (issue 9)

        // Contact lens and spectacle lens orders and prescriptions (issue 10)
    }
}
