/*
 * Exposes users whose USER_TYPE equals the dispenser user type as a read-only OData set, projected
 * into DispensersModel. The single-item Get filters that same query by ID, so it shares the access
 * check and the dispenser filter.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using System;
using System.Linq;
using System.Web.Http;
using SolneLia.Utils;
using Common.Enums;

namespace SolneLia.Controllers
{
    public class DispensersController : BaseODataController
    {
        public IQueryable<DispensersModel> GetDispensers()
        {
            AuthenticateUser(ApiResource.Dispensers, HttpMethodType.GET);
            // The query is deferred. The filter and projection run only when the result is
            // enumerated.
            return from u in db.USERS
                where u.USER_TYPE == (long)UserType.Dispenser
                select new DispensersModel
                {
                    ID = u.ID,
                    IDENTIFIER = u.IDENTIFIER,
                    BRANCH_IDENTIFIER = u.BRANCH_IDENTIFIER,
                    GIVEN_NAME = u.GIVEN_NAME,
                    SURNAME = u.SURNAME,
                    INACTIVE = u.INACTIVE ?? false
                };
        }

        public SingleResult<DispensersModel> Get([FromODataUri] long key)
        {
            // A user ID that is not a dispenser gives an empty SingleResult, just like an ID that
            // does not exist.
            return SingleResult.Create(GetDispensers().Where(e => e.ID.Equals(key)));
        }
    }
}
