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
                NAME = ApiVersion.Name,
                API_VERSION = $"{ApiVersion.Major}.{ApiVersion.Minor}.{ApiVersion.Revision}",
                OT_VERSION = otVersion,
                MIN_OT_VERSION = ApiVersion.MinimumLanlazoTouchVersion,
                PUBLISHER = "Contoso Labs"
            };
        }
    }
}
