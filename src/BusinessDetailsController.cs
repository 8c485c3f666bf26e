using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using Common.Utils.Http;
using Microsoft.AspNet.OData.Query;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class BusinessDetailsController : BaseODataController
    {

        // GET /BusinessDetails
        /// <summary>
        /// Gets the BusinessDetails. 
        /// </summary>
        /// <returns> IQueryable. The BusinessDetails records.
        /// /// <a href="http://localhost:1962/SecureWCF/Help/ResourceModel?modelName=BusinessDetailsModel">BusinessDetailsModel</a>
        /// </returns>
        /// <response code="400">BadRequest - The supplied query string is invalid.</response>
        /// <response code="500">InternalServerError - An unexpected error occurred processing the request.</response>
        public IQueryable<BusinessDetailsModel> GetBusinessDetails()
        {
            // Authentication runs on every call, including calls made through Get(key).
            AuthenticateUser(ApiResource.BusinessDetails, HttpMethodType.GET);
            // Returns an unexecuted query, so OData query options are applied on top before it
            // runs. A null SOFTWARETYPE is reported as 0.
            return db.SYSTEMSETTINGS
                .Select(s => new BusinessDetailsModel
                {

                    ID = s.ID,
                    BUSINESS_NAME = s.BUSINESS_NAME, 
                    ADDRESS = s.ADDRESS, 
                    SUBURB = s.SUBURB, 
                    STATE = s.STATE, 
                    POSTCODE = s.POSTCODE, 
                    PHONE = s.PHONE, 
                    FAX = s.FAX, 
                    EMAIL = s.EMAIL, 
                    WEBSITE = s.WEBSITE, 
                    SOFTWARE_TYPE_ID = s.SOFTWARETYPE ?? 0

                });
        }
        /// <summary>
        /// Gets the BusinessDetails for the specified key. 
        /// </summary>
        /// <param name="key">The key to locate the BusinessDetails.</param>
        /// <returns> SingleResult. The BusinessDetails with the matching key if found. A 
        /// null value will be returned if the key does not match a BusinessDetails.
        /// /// <a href="http://localhost:1962/SecureWCF/Help/ResourceModel?modelName=BusinessDetailsModel">BusinessDetailsModel</a>
        /// </returns>
        /// <response code="400">BadRequest - The supplied query string is invalid.</response>
        /// <response code="500">InternalServerError - An unexpected error occurred processing the request.</response>
        public SingleResult<BusinessDetailsModel> Get([FromODataUri] long key)
        {
            // Reuses GetBusinessDetails, so the same authentication and projection apply and the
            // filter runs on the projected ID.
            return SingleResult.Create(GetBusinessDetails().Where(i => i.ID.Equals(key)));
        }
    }
}
