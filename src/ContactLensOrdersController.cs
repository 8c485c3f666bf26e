/*
 * Serves a single contact lens order by ID over OData, wrapping the filtered query so that an
 * unmatched key gives an empty result.
 */
using SolneLia.Models;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;

namespace SolneLia.Controllers
{
    public partial class ContactLensOrdersController : BaseODataController
    {
        public SingleResult<ContactLensOrdersModel> Get([FromODataUri] long key)
        {
            return SingleResult.Create(GetContactLensOrders().Where(p => p.ID.Equals(key)));
        }
    }
}
