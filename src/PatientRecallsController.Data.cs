/*
 * Lists the patient recalls that have no due date, or fall due on or before a given moment, as
 * PatientRecallsModel rows. The caller must first pass the read check for the recalls resource.
 * The method is internal and takes the cut-off as an argument, so its callers in the assembly
 * decide the due window.
 */
using System;
using System.Linq;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class PatientRecallsController
    {
        /// <summary>The patients' recalls with no DATE_DUE or one due by <paramref name="dueBy"/>.</summary>
        internal IQueryable<PatientRecallsModel> GetPatientRecalls(DateTime dueBy)
        {
            AuthenticateUser(ApiResource.PatientRecalls, HttpMethodType.GET);
            // The HasValue test keeps undated recalls, which the comparison alone would drop
            // because a null date never satisfies <=. With dueBy at day D, a recall due at D-1 and
            // one with no date are kept, and one due at D+1 is not. NOMONTHS is cast to int? to
            // match the model, and RECALLIDENT is renamed IDENTIFIER.
            return db.PATIENT_RECALLS.Where(pr => !pr.DATE_DUE.HasValue || pr.DATE_DUE <= dueBy)
                .Select(pr => new PatientRecallsModel
                {
                    ID = pr.ID,
                    PATIENT_ID = pr.PATIENTID,
                    BRANCH_IDENTIFIER = pr.BRANCH_IDENTIFIER,
                    IDENTIFIER = pr.RECALLIDENT,
                    RECALL_TYPE = pr.RECALL_TYPE,
                    RECALL_COMMENT = pr.RECALL_COMMENT,
                    NO_MONTHS = (int?)pr.NOMONTHS,
                    DATE_DUE = pr.DATE_DUE,
                    DATE_RUN = pr.DATE_RUN,
                    DATE_SENT = pr.DATE_SENT,
                    SENT_VIA = pr.SENT_VIA,
                    SUB_RECALL_ID = pr.SUB_RECALL_ID,
                    DATE_ADDED = pr.DATE_ADDED,
                    DATE_EDITED = pr.DATE_EDITED,
                    USER_ADDED = pr.USER_ADDED,
                    USER_EDITED = pr.USER_EDITED
                });
        }
    }
}
