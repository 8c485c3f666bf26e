/*
 * Offers read-only OData endpoints over patient recalls. Get returns one recall by ID from a query
 * built elsewhere in this partial class. Sent joins each recall row to its recall definition and
 * returns only the rows that carry a sent date.
 */
using System;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class PatientRecallsController : BaseODataController
    {
        public SingleResult<PatientRecallsModel> Get([FromODataUri]long key)
        {
            // SingleResult lets OData answer 404 when the filtered query yields no row, and
            // DateTime.MaxValue is the date argument passed to the shared query.
            return SingleResult.Create(GetPatientRecalls(DateTime.MaxValue).Where(e => e.ID.Equals(key)));
        }

        [HttpGet]
        public IQueryable<SentRecallsModel> Sent()
        {
            AuthenticateUser(ApiResource.PatientRecalls, Common.Utils.Http.HttpMethodType.GET);

            // An inner join, so a recall whose RECALLIDENT matches no RECALLS identifier is left
            // out of the result. The query is returned unexecuted, so OData query options are
            // composed onto it before it runs.
            return db.PATIENT_RECALLS.Join(db.RECALLS
                                                 , pr => pr.RECALLIDENT
                                                 , r => r.IDENTIFIER
                                                 , (pr, r) => new { pr, r })
                                       .Where(h => h.pr.DATE_SENT.HasValue)
                                       .OrderBy(h => h.pr.ID)
                                       .Select(h => new SentRecallsModel
                                                       {
                                                           ID = h.pr.ID,
                                                           DATE_ADDED = h.pr.DATE_ADDED,
                                                           DATE_EDITED = h.pr.DATE_EDITED,
                                                           USER_ADDED = h.pr.USER_ADDED,
                                                           USER_EDITED = h.pr.USER_EDITED,
                                                           BRANCH_IDENTIFIER = h.pr.BRANCH_IDENTIFIER,
                                                           DATE_RUN = h.pr.DATE_RUN,
                                                           DATE_SENT = h.pr.DATE_SENT,
                                                           DESCRIPTION = h.r.DESCRIPTION,
                                                           IDENTIFIER = h.pr.RECALLIDENT,
                                                           NO_MONTHS = (int?)h.pr.NOMONTHS,
                                                           PATIENT_ID = h.pr.PATIENTID,
                                                           RECALL_COMMENT = h.pr.RECALL_COMMENT,
                                                           RECALL_TYPE = h.pr.RECALL_TYPE,
                                                           SENT_VIA = h.pr.SENT_VIA,
                                                           SUB_RECALL_ID = h.pr.SUB_RECALL_ID
                                                       });
        }
    }
}
