/*
 * Exposes the add-on lookup table as a read-only OData feed. Its SINGLE and MULTI columns are
 * renamed to the model's health fund fields.
 */
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using Common.Utils.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class SpectacleLensAddonsDescriptionsController : BaseODataController
    {
        public IQueryable<SpectacleLensAddonsDescriptionsModel> GetSpectacleLensAddonsDescriptions()
        {
            AuthenticateUser(ApiResource.SpectacleLensAddonsDescriptions, HttpMethodType.GET);

            // Returns a query that has not run yet, so OData options and Get's key filter are
            // added before it executes.
            return db.SPECLENS_ADDON_LOOKUP.Select(slal => new SpectacleLensAddonsDescriptionsModel
            {
                ID = slal.ID,
                SINGLE_HEALTH_FUND = slal.SINGLE,
                MULTI_HEALTH_FUND = slal.MULTI,
                DESCRIPTION = slal.DESCRIPTION
            });
        }

        /// <summary>
        /// Reuses the list query, so the same authentication runs, and narrows the result to at
        /// most the row with this ID.
        /// </summary>
        public SingleResult<SpectacleLensAddonsDescriptionsModel> Get([FromODataUri] long key)
        {
            return SingleResult.Create(GetSpectacleLensAddonsDescriptions().Where(i => i.ID.Equals(key)));
        }
    }
}
