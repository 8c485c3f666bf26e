using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.OData;
using SolneLia.Models;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Reference lists keyed by a numeric id, written in the code. Made with <c>new</c> by the
    /// controllers that check a value against a list; it reads no database and does not authenticate.
    /// </summary>
    public class StaticReferenceIdController : ODataController
    {
        // Reference lists, business details and users (issue 3)
        public IQueryable<StaticReferenceUserType> GetUserTypes(int? id = null)
        {
            if (id == null)
                return Enumerable.Empty<StaticReferenceUserType>().AsQueryable();
            return new List<StaticReferenceUserType>
            {
                new StaticReferenceUserType { ID = 1, NAME = "Optometrist" },
                new StaticReferenceUserType { ID = 2, NAME = "Dispenser" },
                new StaticReferenceUserType { ID = 3, NAME = "Manager" },
                new StaticReferenceUserType { ID = 4, NAME = "Stock" }
            }.Where(t => t.ID == id).AsQueryable();
        }

        // Patients (issue 5)

        // Appointments, examinations, optometrists and recalls (issue 6)

        // Patient invoices and receipts (issue 7)

        // Stock items and the barcode queue (issue 8)

        // Inventory arrivals, returns and purchase orders (issue 9)

        // Contact lens and spectacle lens orders and prescriptions (issue 10)
    }
}
