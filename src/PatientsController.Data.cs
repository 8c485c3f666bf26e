/*
 * Builds the patient list query with per-field masking. The caller's GET access decides whether
 * sensitive fields are copied or left null. That decision is also stored in ShowAllProperties on
 * the controller instance.
 */
using System.Linq;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class PatientsController
    {
        // GET /Patients
        /// <summary>
        /// Gets the Patients; OData query options apply. A user who may also update Patients sees
        /// (and may search on) all properties; any other reader sees the names, birth date, address
        /// and the home and office phones, the other properties are null.
        /// </summary>
        private IQueryable<PatientsModel> GetPatientsData()
        {
            // A null access is treated like one without SET_UPDATE, giving the restricted view.
            var access = AuthenticateUser(ApiResource.Patients, HttpMethodType.GET);
            ShowAllProperties = access != null && access.SET_UPDATE;

            // Copied into a local so the deferred query captures a bool fixed at this point. It
            // does not read the controller property later, when the query runs.
            var showAll = ShowAllProperties;
            // The query is returned unexecuted so OData options apply before it runs. A filter on
            // a masked property compares against null, so a restricted reader cannot find a
            // patient by that value.
            return db.PATIENTs.Select(p => new PatientsModel
            {
                ID = p.ID,
                TITLE = p.TITLE,
                GIVEN = p.GIVEN,
                MIDDLE = p.MIDDLE,
                SURNAME = p.SURNAME,
                NICKNAME = showAll ? p.NICKNAME : null,
                GENDER = p.GENDER,
                BIRTHDATE = p.BIRTHDATE,
                BRANCH_IDENTIFIER = p.BRANCH_IDENTIFIER,
                RESIDENT_ADDRESS = p.RESIDENT_ADDRESS,
                RESIDENT_SUBURB = p.RESIDENT_SUBURB,
                RESIDENT_STATE = p.RESIDENT_STATE,
                RESIDENT_POSTCODE = p.RESIDENT_POSTCODE,
                HOME_PHONE = p.HOME_PHONE,
                OFFICE_PHONE = p.OFFICE_PHONE,
                MOBILE_PHONE = showAll ? p.MOBILE_PHONE : null,
                EMAIL = showAll ? p.EMAIL : null,
                SOURCE = showAll ? p.SOURCE : null,
                REFERENCE = showAll ? p.REFERENCE : null,
                HEALTHFUND_IDENTIFIER = showAll ? p.HEALTHFUND_IDENTIFIER : null,
                MEMBER_NUMBER = showAll ? p.MEMBER_NUMBER : null,
                HEALTHFUND_REFNO = showAll ? p.HEALTHFUND_REFNO : null,
                MEDICARE_NUMBER = showAll ? p.MEDICARE_NUMBER : null,
                MEDICARE_REFNO = showAll ? p.MEDICARE_REFNO : null,
                MEDICARE_EXPIRY = showAll ? p.MEDICARE_EXPIRY : null,
                DVA_NUMBER = showAll ? p.DVA_NUMBER : null,
                NHI_NUMBER = showAll ? p.NHI_NUMBER : null,
                INACTIVE = p.INACTIVE,
                DATE_ADDED = p.DATE_ADDED,
                DATE_EDITED = p.DATE_EDITED,
                USER_ADDED = p.USER_ADDED,
                USER_EDITED = p.USER_EDITED
            });
        }
    }
}
