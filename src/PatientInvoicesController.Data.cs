/*
 * Exposes invoices as a queryable of PatientInvoicesModel once the caller passes the read check
 * for the invoices resource.
 */
using System.Linq;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class PatientInvoicesController
    {
        // GET /PatientInvoices
        /// <summary>Gets the patient invoices; OData query options apply.</summary>
        public IQueryable<PatientInvoicesModel> GetPatientInvoices()
        {
            AuthenticateUser(ApiResource.PatientInvoices, HttpMethodType.GET);
            // The projection is returned unexecuted, so any further query operators compose onto
            // it and are translated with it; PATIENTID is renamed PATIENT_ID on the way.
            return db.INVOICEs.Select(i => new PatientInvoicesModel
            {
                ID = i.ID,
                PATIENT_ID = i.PATIENTID,
                SALE_DATE = i.SALE_DATE,
                TOTAL = i.TOTAL,
                EXPORTED = i.EXPORTED
            });
        }
    }
}
