/*
 * Exposes user accounts as a read-only OData collection with single-item lookup.
 */
using SolneLia.Models;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Utils;
using Newtonsoft.Json;

namespace SolneLia.Controllers
{
    public class UsersController : BaseODataController
    {
        // ========================================================
        //
        // USERS
        //
        // ========================================================
        public IQueryable<UsersModel> GetUsers()
        {
            AuthenticateUser(ApiResource.Users);

            // Maps storage columns to API names, for example EMAILADDRESS to EMAIL_ADDRESS and
            // ROAMING_USER to IS_ROAMING_USER. Null INACTIVE, ROAMING_USER and USEAPPBOOK values
            // become false, and USER_TYPE is exposed as an int.
            return db.USERS.Select(u => new UsersModel
            {
                ID = u.ID,
                IDENTIFIER = u.IDENTIFIER,
                DATE_ADDED = u.DATE_ADDED,
                DATE_EDITED = u.DATE_EDITED,
                EMAIL_ADDRESS = u.EMAILADDRESS,
                EXTERNAL_USER_ID = u.EXTERNAL_USER_ID,
                GIVEN_NAME = u.GIVEN_NAME,
                INACTIVE = u.INACTIVE ?? false,
                IS_ADMINISTRATOR = u.IS_ADMINISTRATOR,
                IS_ROAMING_USER = u.ROAMING_USER ?? false,
                SURNAME = u.SURNAME,
                USE_APPBOOK = u.USEAPPBOOK ?? false,
                USERNAME = u.USERNAME,
                USER_ADDED = u.USER_ADDED,
                USER_EDITED = u.USER_EDITED,
                USER_TYPE = (int) u.USER_TYPE
            });
        }

        public SingleResult<UsersModel> Get([FromODataUri] long key)
        {
            // Goes through GetUsers, so the Users authorization also guards single lookups.
            return SingleResult.Create(GetUsers().Where(e => e.ID.Equals(key)));
        }
    }
}
