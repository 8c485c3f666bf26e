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

        // Patient invoices and receipts (issue 7)

        // Stock items and the barcode queue (issue 8)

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
    }
}
