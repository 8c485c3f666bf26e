/*
 * Exposes receipts as a queryable of PatientReceiptsModel once the caller passes the read check
 * for the receipts resource.
 */
using System.Linq;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class PatientReceiptsController
    {
        // GET /PatientReceipts
        /// <summary>Gets the receipts; OData query options apply.</summary>
        public IQueryable<PatientReceiptsModel> GetPatientReceipts()
        {
            AuthenticateUser(ApiResource.PatientReceipts, HttpMethodType.GET);
            // The amounts PAYABLE, PAID, CHANGE and GST_TOTAL are copied as stored, and nothing is
            // recomputed. The IQueryable stays unexecuted, so later operators run in the same
            // query.
            return db.RECEIPTS.Select(r => new PatientReceiptsModel
            {
                ID = r.ID,
                PATIENT_ID = r.PATIENT_ID,
                BRANCH_IDENTIFIER = r.BRANCH_IDENTIFIER,
                RECEIPT_DATE = r.RECEIPT_DATE,
                PAYABLE = r.PAYABLE,
                PAID = r.PAID,
                CHANGE = r.CHANGE,
                GST_TOTAL = r.GST_TOTAL,
                USER_IDENTIFIER = r.USER_IDENTIFIER,
                DATE_ADDED = r.DATE_ADDED,
                USER_ADDED = r.USER_ADDED
            });
        }
    }
}
