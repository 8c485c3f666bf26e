/*
 * Exposes the cancelled-order reasons table as an OData collection and a by-key lookup, each
 * projected to ID and REASON.
 */
using System.Linq;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Routing;
using SolneLia.Models;
using System.Web.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class OrderCancelledReasonsController : BaseODataController
    {
        // GET odata/OrderCancelledReasons
        public IQueryable<OrderCancelledReasonsModel> GetOrderCancelledReasons()
        {
            // Authenticate username and password
            AuthenticateUser(ApiResource.OrderCancelledReasons, Common.Utils.Http.HttpMethodType.GET);

            // Return query
            return from r in db.CANCELLED_REASONS
                   select new OrderCancelledReasonsModel()
                   {
                       ID = r.ID,
                       REASON = r.REASON
                   };
        }

        // GET odata/OrderCancelledReasons(key)
        public SingleResult<OrderCancelledReasonsModel> Get([FromODataUri] long key)
        {
            // Composes a filter on the collection query. The authentication in
            // GetOrderCancelledReasons therefore also guards this lookup, and the filter runs
            // inside that query.
            return SingleResult.Create(GetOrderCancelledReasons().Where(e => e.ID.Equals(key)));
        }
    }
}
