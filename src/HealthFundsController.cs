/*
 * Serves health funds read-only over OData, projecting each fund's contact, address, rebate and
 * notes fields into a model, with a keyed lookup that filters the same query.
 */
using SolneLia.Models;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using System.Linq;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class HealthFundsController : BaseODataController
    {
        // GET HealthFunds
        public IQueryable<HealthFundsModel> GetHealthFunds()
        {
            AuthenticateUser(ApiResource.HealthFunds, HttpMethodType.GET);

            // The projection stays an unexecuted query, so OData options such as filters and
            // paging are translated into the database query.
            return from b in db.HEALTH_FUNDS
                   select new HealthFundsModel
                   {
                       ID = b.ID,
                       ADDRESS = b.ADDRESS,
                       CONTACT = b.CONTACT,
                       EMAIL = b.EMAIL,
                       FAX = b.FAX,
                       IDENTIFIER = b.IDENTIFIER,
                       NAME = b.NAME,
                       NOTES = b.NOTES,
                       PHONE1 = b.PHONE1,
                       PHONE2 = b.PHONE2,
                       POSTCODE = b.POSTCODE,
                       REBATE = b.REBATE,
                       STATE = b.STATE,
                       SUBURB = b.SUBURB,
                       WEBSITE = b.WEBSITE
                   };
        }

        public System.Web.Http.SingleResult<HealthFundsModel> Get([FromODataUri] long key)
        {
            // The lookup goes through GetHealthFunds, so it is authenticated the same way. A key
            // with no matching fund gives an empty result.
            return System.Web.Http.SingleResult.Create(GetHealthFunds().Where(e => e.ID.Equals(key)));
        }
    }
}
