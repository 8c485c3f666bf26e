/*
 * Exposes recall types as a read-only OData query that projects each record to a model, reporting
 * a missing month count as 0. The single-item lookup filters that same query by ID, so it shares
 * the same authentication call.
 */
using SolneLia.Models;
using System.Linq;
using Microsoft.AspNet.OData;
using Common.Utils.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class RecallTypesController : BaseODataController
    {
        public IQueryable<RecallTypesModel> GetRecallTypes()
        {
            AuthenticateUser(ApiResource.RecallTypes, HttpMethodType.GET);
            return db.RECALLS.Select(r => new RecallTypesModel()
            {
                ID = r.ID,
                IDENTIFIER = r.IDENTIFIER,
                DESCRIPTION = r.DESCRIPTION,
                NO_MONTHS = r.NO_MONTHS ?? 0
            });
        }

        public System.Web.Http.SingleResult<RecallTypesModel> Get([FromODataUri] long key)
        {
            return System.Web.Http.SingleResult.Create(GetRecallTypes().Where(e => e.ID.Equals(key)));
        }
    }
}
