/*
 * Serves voucher types read-only over OData, after authorizing a GET against the patient receipts
 * resource code.
 */
using Microsoft.AspNet.OData;
using SolneLia.Models;
using System.Linq;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public class VoucherTypesController : BaseODataController
    {
        public IQueryable<VoucherTypesModel> GetVoucherTypes()
        {
            AuthenticateUser(Utils.ApiResource.PatientReceipts, Common.Utils.Http.HttpMethodType.GET);

            return db.VOUCHER_TYPES.Select(vt => new VoucherTypesModel
            {
                ID = vt.ID,
                VOUCHER_TYPE = vt.VOUCHER_TYPE,
                AMOUNT = vt.AMOUNT,
                EXPIRY_DATE = vt.EXPIRY_DATE
            });
        }

        /// <summary>
        /// Reuses the list query, so the same authorization and projection apply, and narrows it to
        /// one ID; an unmatched key gives an empty result.
        /// </summary>
        public SingleResult<VoucherTypesModel> Get([FromODataUri] long key)
        {
            return SingleResult.Create(GetVoucherTypes().Where(i => i.ID.Equals(key)));
        }
    }
}
