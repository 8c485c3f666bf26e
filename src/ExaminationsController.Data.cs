/*
 * Reads examinations. GetExaminations returns a deferred projection of EXAMINATION rows onto
 * ExaminationsModel, and the keyed Get narrows that same projection to one ID. Both reads
 * therefore share one permission check and one field list.
 */
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class ExaminationsController
    {
        // GET /Examinations
        /// <summary>Gets the examinations; OData query options apply.</summary>
        public IQueryable<ExaminationsModel> GetExaminations()
        {
            // Examinations are checked against the Optometrists resource, so reading them takes
            // the optometrists' GET permission rather than one of their own.
            AuthenticateUser(ApiResource.Optometrists, HttpMethodType.GET);
            return db.EXAMINATIONs.Select(e => new ExaminationsModel
            {
                ID = e.ID,
                PATIENT_ID = e.PATIENT_ID,
                BRANCH_IDENTIFIER = e.BRANCH_IDENTIFIER,
                USER_IDENTIFIER = e.USER_IDENTIFIER,
                EXAM_DATE = e.EXAM_DATE,
                EXAM_TIME = e.EXAM_TIME,
                EXAM_DESCRIPTION = e.EXAM_DESCRIPTION,
                COMPLETED = e.COMPLETED,
                FINALISED = e.FINALISED,
                COMPLAINT_NOTE = e.COMPLAINT_NOTE,
                GENERAL_HEALTH_NOTE = e.GENERAL_HEALTH_NOTE,
                PAST_OCULAR_HISTORY_NOTE = e.PAST_OCULAR_HISTORY_NOTE,
                FAMILY_OCULAR_HISTORY_NOTE = e.FAMILY_OCULAR_HISTORY_NOTE,
                ADVICE_MANAGEMENT_NOTE = e.ADVICE_MANAGEMENT_NOTE,
                DATE_ADDED = e.DATE_ADDED,
                DATE_EDITED = e.DATE_EDITED,
                USER_ADDED = e.USER_ADDED,
                USER_EDITED = e.USER_EDITED
            });
        }

        // GET /Examinations(key)
        public SingleResult<ExaminationsModel> Get([FromODataUri] long key)
        {
            // SingleResult lets OData apply $select and $expand to the single row and answer 404
            // when no examination has the key.
            return SingleResult.Create(GetExaminations().Where(e => e.ID.Equals(key)));
        }
    }
}
