/*
 * Serves the optometrist linked to one examination by looking up the examination's USER_IDENTIFIER
 * and matching it against OptometristsController's optometrist data.
 */
using System.Web.Http;
using System.Linq;
using SolneLia.Models;
using Microsoft.AspNet.OData;
using Common.Utils.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class ExaminationsController : BaseODataController
    {
        public SingleResult<OptometristsModel> GetOptometrist([FromODataUri] long key)
        {
            AuthenticateUser(ApiResource.Optometrists, HttpMethodType.GET);

            // FirstOrDefault yields null when no examination has this key, and that null is then
            // used as the filter value.
            var optometristIdentifier = db.EXAMINATIONs.Where(e => e.ID.Equals(key)).Select(e => e.USER_IDENTIFIER).FirstOrDefault();

            using (var optometristsController = new OptometristsController())
            {
                var result = optometristsController.GetOptometristsData().Where(u => u.IDENTIFIER.Equals(optometristIdentifier));
                return SingleResult.Create(result);
            }
        }
    }
}
