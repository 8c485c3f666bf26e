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
        // Reference lists, business details and users
        public IQueryable<StaticReferenceId> GetUserTypes(int? id = null)
        {
            if (id == null)
                return Enumerable.Empty<StaticReferenceId>().AsQueryable();
            return new List<StaticReferenceId>
            {
                new StaticReferenceId { ID = 1, NAME = "Optometrist" },
                new StaticReferenceId { ID = 2, NAME = "Dispenser" }
            }.Where(t => t.ID == id).AsQueryable();
        }

        // Stock items and the barcode queue
        private static readonly List<StaticReferenceStockType> StockTypes = new List<StaticReferenceStockType>
        {
            new StaticReferenceStockType { ID = 2, NAME = "Frame", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 3, NAME = "Sunglasses (without Lenses)", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 4, NAME = "Spectacle Lens", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 5, NAME = "Contact Lens", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 6, NAME = "Contact Lens Solution", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 7, NAME = "Contact Lens Lens Care", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 8, NAME = "Spectacle Lens Addon", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 9, NAME = "Spectacle Lens Tint", BARCODE_QUEUE = true },
            new StaticReferenceStockType { ID = 10, NAME = "Contact Lens Tint", BARCODE_QUEUE = true }
        };

        /// <summary>The stock type with this id (the values of Common.ReferenceData.StockType); none for null.</summary>
        public IEnumerable<StaticReferenceStockType> GetStockTypes(long? id)
        {
            return StockTypes.Where(t => t.ID == id);
        }

        private static readonly List<StaticReferenceId> SunglassesUvRatings = new List<StaticReferenceId>
        {
            new StaticReferenceId { ID = 0, NAME = "Category 0" },
            new StaticReferenceId { ID = 1, NAME = "Category 1" },
            new StaticReferenceId { ID = 2, NAME = "Category 2" },
            new StaticReferenceId { ID = 3, NAME = "Category 3" },
            new StaticReferenceId { ID = 4, NAME = "Category 4" }
        };

        /// <summary>The UV rating of sunglasses with this id; none for null.</summary>
        public IEnumerable<StaticReferenceId> GetSunglassesUvRating(long? id)
        {
            return SunglassesUvRatings.Where(r => r.ID == id);
        }


        // Inventory arrivals, returns and purchase orders
        /// <summary>The arrival type with the given id (none for a null id). Type 3 is consignment
        /// stock (no costs or totals), 2 and 5 leave the stock on hand as it is, 5 is display stock.</summary>
        public IEnumerable<StaticReferenceId> GetArrivalTypes(int? id)
        {
            return new List<StaticReferenceId>
            {
                new StaticReferenceId { ID = 1, NAME = "Invoice" },
                new StaticReferenceId { ID = 2, NAME = "Approval" },
                new StaticReferenceId { ID = 3, NAME = "Consignment" },
                new StaticReferenceId { ID = 5, NAME = "Display" }
            }.Where(t => id != null && t.ID == id);
        }

        /// <summary>The return type with the given id (none for a null id). Type 2 adds nothing to
        /// the totals, type 3 leaves the stock on hand as it is.</summary>
        public IEnumerable<StaticReferenceId> GetReturnTypes(int? id)
        {
            return new List<StaticReferenceId>
            {
                new StaticReferenceId { ID = 1, NAME = "Credit" },
                new StaticReferenceId { ID = 2, NAME = "Exchange" },
                new StaticReferenceId { ID = 3, NAME = "Consignment" }
            }.Where(t => id != null && t.ID == id);
        }
    }
}
