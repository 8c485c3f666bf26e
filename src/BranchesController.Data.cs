/*
 * Reads branches. GetBranches checks the caller's GET permission for the Branches resource and
 * returns a deferred query that projects each BRANCH row onto BranchesModel. The OData query
 * options sent with the request compose onto that query before it runs.
 */
using System.Linq;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class BranchesController
    {
        // GET /Branches
        /// <summary>Gets the Branches; OData query options apply.</summary>
        public IQueryable<BranchesModel> GetBranches()
        {
            // Permission is looked up under the Branches resource for the GET verb.
            AuthenticateUser(ApiResource.Branches, HttpMethodType.GET);
            // Only the columns listed in this projection can be selected, filtered or ordered
            // through OData.
            return db.BRANCHes.Select(b => new BranchesModel
            {
                ID = b.ID,
                IDENTIFIER = b.IDENTIFIER,
                NAME = b.NAME,
                ABN = b.ABN,
                ADDRESS = b.ADDRESS,
                SUBURB = b.SUBURB,
                STATE = b.STATE,
                POSTCODE = b.POSTCODE,
                PHONE = b.PHONE,
                FAX = b.FAX,
                EMAIL = b.EMAIL,
                WEBSITE = b.WEBSITE,
                BUSINESS_PROVIDER_NUMBER = b.BUSINESS_PROVIDER_NUMBER,
                DATE_ADDED = b.DATE_ADDED,
                DATE_EDITED = b.DATE_EDITED,
                USER_ADDED = b.USER_ADDED,
                USER_EDITED = b.USER_EDITED
            });
        }
    }
}
