using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Common.ErrorHandling;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Handles PATCH for a single branch.
    /// </summary>
    public class BranchController : BaseODataController
    {
        // PATCH /Branch
        /// <summary>
        /// Updates the supplied attributes of an existing Branch.
        /// When this method is used, the following Branch attribute must not be empty if it is supplied.
        /// <ul><li>NAME</li></ul>
        /// </summary>
        /// <remarks>
        /// For details of supplying null values on Patch 
        /// please visit http://www.odata.org/developers/protocols/json-format        
        /// </remarks>
        /// <param name="key">The key to locate the Branch for editing.</param>
        /// <param name="delta">The delta object containing new values for the non-key attributes.
        ///  For further information on the delta object <a href="http://localhost:1962/Home/ODataSupport?topic=Delta">please visit here</a>
        ///<br/>
        /// Input parameters <a href="http://localhost:1962/Help/ResourceModel?modelName=BranchModel">view Parameter Model</a>
        /// </param>
        /// <returns> 
        /// IHttpActionResult. Status code 202 if edit was successful. 
        /// Status code 400 if the Branch is invalid. Status code 409 if the Branch is locked for editing.
        /// </returns>
        /// <response code="202">Accepted - The Branch was successfully updated.</response>
        /// <response code="400">BadRequest - The Branch is invalid.</response>
        /// <response code="401">Unauthorized - Access to update the Branch is unauthorized.</response>
        /// <response code="404">NotFound - The key did not match any Branch records or no appropriate Branch record found.</response>
        /// <response code="409">Conflict - The Branch is currently locked for editing. Please try again later.</response>
        /// <response code="500">InternalServerError - An unexpected error occurred processing the request.</response>  
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<BranchModel> delta)
        {
            AuthenticateUser(ApiResource.Branches, HttpMethodType.PATCH);

            if (RequestIsInvalid(delta))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // Runs before the row is read, so a locked branch returns 409 whether or not it would
            // be found.
            await CheckRecordIsLockedAsync("BRANCH", key).ConfigureAwait(false);

            var branch = await db.BRANCHes.FindAsync(key).ConfigureAwait(false);

            if (branch == null)
                return NotFound();

            // Copying into a model lets Delta overwrite only the supplied properties. Properties
            // that were not supplied keep their stored values when copied back.
            var model = new BranchModel
            {
                ABN = branch.ABN,
                ADDRESS = branch.ADDRESS,
                BUSINESS_PROVIDER_NUMBER = branch.BUSINESS_PROVIDER_NUMBER,
                EMAIL = branch.EMAIL,
                FAX = branch.FAX,
                NAME = branch.NAME,
                PHONE = branch.PHONE,
                POSTCODE = branch.POSTCODE,
                STATE = branch.STATE,
                SUBURB = branch.SUBURB,
                WEBSITE = branch.WEBSITE
            };

            delta.Patch(model);

            // Only the supplied properties are validated. NAME fails when it is blank, whitespace
            // or "0".
            if (!ModelIsValid(model, delta?.GetChangedPropertyNames()))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            branch.ABN = model.ABN;
            branch.ADDRESS = model.ADDRESS;
            branch.BUSINESS_PROVIDER_NUMBER = model.BUSINESS_PROVIDER_NUMBER;
            branch.EMAIL = model.EMAIL;
            branch.FAX = model.FAX;
            branch.NAME = model.NAME;
            branch.PHONE = model.PHONE;
            branch.POSTCODE = model.POSTCODE;
            branch.STATE = model.STATE;
            branch.SUBURB = model.SUBURB;
            branch.WEBSITE = model.WEBSITE;

            // Returns 202 on success, 400 when the save fails, and 404 if the row was removed
            // meanwhile.
            return await SaveChangesAsync(key, branch, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        private bool ModelIsValid(BranchModel model, IEnumerable<string> changedPropertyNames)
        {

            if (ValueIsMissing("NAME", model.NAME, changedPropertyNames))
                return false;
            return true;
        }

        internal override bool ResourceExists(long key)
        {
            return db.BRANCHes.Any(e => e.ID == key);
        }

        internal override long GetRecordId(object record)
        {
            return ((BRANCH) record).ID;
        }
    }
}
