/*
 * Serves read access to contact lens prescriptions. GetContactLensRxs returns an unexecuted
 * IQueryable that joins CONTACT_RX rows to USERS and projects them into ContactLensRxsModel. Get
 * adds an ID filter to that same query and wraps it as a single result, so both endpoints share
 * one projection and one authentication check.
 */
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using Common.Utils.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Provides CRUD operations for Contact Lens prescriptions
    /// </summary>
    public class ContactLensRxsController : BaseODataController
    {
        /// <summary>
        /// Query for all valid Contact Lens Rxs
        /// </summary>
        /// <returns>200 OK with applicable Contact Lens Rxs, or no Content</returns>
        /// <httpMethods>GET</httpMethods>
        public IQueryable<ContactLensRxsModel> GetContactLensRxs()
        {
            #region Authorised User Check

            // Get calls this method, so the same GET permission check also guards single-record
            // lookups.
            AuthenticateUser(ApiResource.ContactLensRxs, HttpMethodType.GET);

            #endregion

            #region Return Contact Lens Rx

            // This is an inner join on USER_IDENTIFIER equals IDENTIFIER, so prescriptions whose
            // identifier matches no user are left out. A prescription whose identifier matches
            // several users appears once per match. OPTOMETRIST_ID is read back as the matched
            // user's ID, reversing the IDENTIFIER stored on insert. Nullable eye-only flags become
            // false, and a null PATIENTID becomes 0.
            return db.CONTACT_RX.Join(
                                      // The sequence to join to the first sequence.
                                      db.USERS,

                                      // A function to extract the join key from each element of the first sequence.
                                      contactLensRx => contactLensRx.USER_IDENTIFIER,

                                      // A function to extract the join key from each element of the second sequence.
                                      u => u.IDENTIFIER,

                                      // A function to create a result element from two matching elements.
                                      (contactLensRx, u) => new ContactLensRxsModel()
                                      {
                                          ID = contactLensRx.ID,
                                          BRANCH_IDENTIFIER = contactLensRx.BRANCH_IDENTIFIER,
                                          COMMENT = contactLensRx.COMMENT,
                                          DATE_ADDED = contactLensRx.DATE_ADDED,
                                          DATE_EDITED = contactLensRx.DATE_EDITED,
                                          EXPIRY_DATE = contactLensRx.EXPIRY_DATE,
                                          LEFT_ADD = contactLensRx.LEFT_ADD,
                                          LEFT_AXIS = contactLensRx.LEFT_AXIS,
                                          LEFT_BASE_CURVE_1 = contactLensRx.LEFT_BASE_CURVE_1,
                                          LEFT_BASE_CURVE_2 = contactLensRx.LEFT_BASE_CURVE_2,
                                          LEFT_BASE_CURVE_3 = contactLensRx.LEFT_BASE_CURVE_3,
                                          LEFT_CYL = contactLensRx.LEFT_CYL,
                                          LEFT_DIAMETER_1 = contactLensRx.LEFT_DIAMETER_1,
                                          LEFT_DIAMETER_2 = contactLensRx.LEFT_DIAMETER_2,
                                          LEFT_DIAMETER_3 = contactLensRx.LEFT_DIAMETER_3,
                                          LEFT_DNHML = contactLensRx.LEFT_DNHML,
                                          LEFT_EYE_ONLY = contactLensRx.LEFT_EYE_ONLY ?? false,
                                          LEFT_LENS_BARCODE = contactLensRx.LEFT_LENSCODE,
                                          LEFT_LENS_DESCRIPTION = contactLensRx.LEFT_LENS_DESCRIPTION,
                                          LEFT_MONO_DN = contactLensRx.LEFT_MONO_DN,
                                          LEFT_OPTIC_SIZE = contactLensRx.LEFT_OPTIC_SIZE,
                                          LEFT_SPHERE = contactLensRx.LEFT_SPHERE,
                                          LEFT_SPHERE2 = contactLensRx.LEFT_SPHERE2,
                                          OPTOMETRIST_ID = u.ID,
                                          PATIENT_ID = contactLensRx.PATIENTID ?? 0,
                                          PRACTICE_COMMENT = contactLensRx.PRACTICE_COMMENT,
                                          RIGHT_ADD = contactLensRx.RIGHT_ADD,
                                          RIGHT_AXIS = contactLensRx.RIGHT_AXIS,
                                          RIGHT_BASE_CURVE_1 = contactLensRx.RIGHT_BASE_CURVE_1,
                                          RIGHT_BASE_CURVE_2 = contactLensRx.RIGHT_BASE_CURVE_2,
                                          RIGHT_BASE_CURVE_3 = contactLensRx.RIGHT_BASE_CURVE_3,
                                          RIGHT_CYL = contactLensRx.RIGHT_CYL,
                                          RIGHT_DIAMETER_1 = contactLensRx.RIGHT_DIAMETER_1,
                                          RIGHT_DIAMETER_2 = contactLensRx.RIGHT_DIAMETER_2,
                                          RIGHT_DIAMETER_3 = contactLensRx.RIGHT_DIAMETER_3,
                                          RIGHT_DNHML = contactLensRx.RIGHT_DNHML,
                                          RIGHT_EYE_ONLY = contactLensRx.RIGHT_EYE_ONLY ?? false,
                                          RIGHT_LENS_BARCODE = contactLensRx.RIGHT_LENSCODE,
                                          RIGHT_LENS_DESCRIPTION = contactLensRx.RIGHT_LENS_DESCRIPTION,
                                          RIGHT_MONO_DN = contactLensRx.RIGHT_MONO_DN,
                                          RIGHT_OPTIC_SIZE = contactLensRx.RIGHT_OPTIC_SIZE,
                                          RIGHT_SPHERE = contactLensRx.RIGHT_SPHERE,
                                          RIGHT_SPHERE2 = contactLensRx.RIGHT_SPHERE2,
                                          RXDATE = contactLensRx.RXDATE,
                                          USER_ADDED = contactLensRx.USER_ADDED,
                                          USER_EDITED = contactLensRx.USER_EDITED
                                      });

            #endregion
        }

        /// <summary>
        /// Query for a single Contact Lens Rx
        /// </summary>
        /// <param name="key">Contact Lens Rx ID</param>
        /// <returns>200 OK with Contact Lens Rx, 400 BadRequest, or 404 NotFound</returns>
        /// <httpMethods>GET</httpMethods>
        public SingleResult<ContactLensRxsModel> Get([FromODataUri] long key)
        {
            // The key filter is applied after the join, so a prescription with no matching user
            // yields an empty result, the same as an unknown ID.
            return SingleResult.Create(GetContactLensRxs().Where(e => e.ID.Equals(key)));
        }
    }
}
