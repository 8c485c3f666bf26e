using System.Linq;
using Common.Utils.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;

namespace SolneLia.Controllers
{
    public partial class BranchesController : BaseODataController
    {
        // GET /Branches
        /// <summary>
        /// Gets the Branch for the specified key. 
        /// </summary>
        /// <param name="key">The key to locate the Branch.</param>
        /// <returns> SingleResult. The Branch with the matching key if found. A 
        /// null value will be returned if the key does not match a Branch.
        ///<a href="http://localhost:1962/Help/ResourceModel?modelName=BranchesModel">BranchesModel</a>
        /// </returns>
        /// <response code="400">BadRequest - The supplied query string is invalid.</response>
        /// <response code="500">InternalServerError - An unexpected error occurred processing the request.</response>
        public SingleResult<BranchesModel> Get([FromODataUri] long key)
        {
            // The key filter is added to the query, so an unmatched key gives an empty
            // SingleResult rather than an error.
            return SingleResult.Create(GetBranches().Where(e => e.ID.Equals(key)));
        }
    }
}
