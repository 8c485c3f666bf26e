/*
 * Updates only the EXPORTED flag of an invoice through PUT and copies it to every item of the
 * invoice before saving; all other values in the body are ignored.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class PatientInvoiceController : BaseODataController
    {
        public async Task<IHttpActionResult> Put([FromODataUri] long key, PatientInvoiceModel delta)
        {
            AuthenticateUser(ApiResource.PatientInvoices, HttpMethodType.PUT);

            if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            INVOICE patientInvoice = await db.INVOICEs.FindAsync(key).ConfigureAwait(false);

            // The invoice is looked up before the lock check, so an unknown key returns Not Found
            // without the lock being checked.
            if (patientInvoice == null) return NotFound();
            await CheckRecordIsLockedAsync("INVOICE", key).ConfigureAwait(false);

            patientInvoice.EXPORTED = delta.EXPORTED;
            // Each item is given the same flag as the invoice.
            foreach (INVOICE_ITEMS item in patientInvoice.INVOICE_ITEMS) item.EXPORTED = delta.EXPORTED;

            return await SaveChangesAsync(key, patientInvoice, HttpMethodType.PUT).ConfigureAwait(false);
        }

        internal override bool ResourceExists(long key)
        {
            return db.INVOICEs.Any(e => e.ID == key);
        }

        internal override long GetRecordId(object record)
        {
            return ((INVOICE)record).ID;
        }
    }
}
