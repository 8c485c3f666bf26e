using Common.Utils.Http;
using SolneLia.Models;
using System.Linq;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    /// <summary>
    /// This method will retrieve reference data pertaining to the Lanlazo Touch system, such as version number and publisher data
    /// </summary>
    public class StaticReferenceController : BaseODataController
    {
        /// <summary>
        /// Generates the static data for the web api.
        /// </summary>
        /// <returns><see cref="StaticReferenceModel"/></returns>
        /// <path>api/v2/system/staticReference</path>
        /// <verb>GET</verb>
        /// <response><see cref="StaticReferenceModel"/></response>
        public StaticReferenceModel Get()
        {
            // The caller is authenticated before any settings are read.
            AuthenticateUser(ApiResource.StaticReferenceData, HttpMethodType.GET);
            // "?" is returned as OT_VERSION when the settings row cannot be read.
            string otVersion = "?";
            try
            {
                // Any failure here, including an empty DBSETTINGS table, is swallowed so the
                // endpoint still answers.
                otVersion = db.DBSETTINGS.FirstOrDefault().PROGRAM_VERSION;
            }
            catch { }
            return new StaticReferenceModel
            {
                NAME = "Lanlazo Touch API",
                API_VERSION = $"{WebApiConfig.WEB_API_MAJOR_VERSION}.{WebApiConfig.WEB_API_MINOR_VERSION}.{WebApiConfig.WEB_API_REVISION_VERSION}",
                OT_VERSION = otVersion,
                MIN_OT_VERSION = "4.0.0",
                PUBLISHER = "Contoso Labs"
            };
        }
    }
}
