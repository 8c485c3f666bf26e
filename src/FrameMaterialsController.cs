/*
 * Serves frame materials read-only over OData as ID, IDENTIFIER and NAME projections, with a keyed
 * lookup that filters the list query.
 */
using SolneLia.Models;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using System;
using System.Linq;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class FrameMaterialsController : BaseODataController
    {

        // GET FrameMaterials
        public IQueryable<FrameMaterialsModel> GetFrameMaterials()
        {
            AuthenticateUser(ApiResource.FrameMaterials, HttpMethodType.GET);

            // Returned as an unexecuted query, so OData filtering and paging run in the database.
            return from fm in db.FRAMEMATERIALS
                   select new FrameMaterialsModel
                   {
                       ID = fm.ID,
                       IDENTIFIER = fm.IDENTIFIER,
                       NAME = fm.NAME
                   };
        }

        public System.Web.Http.SingleResult<FrameMaterialsModel> Get([FromODataUri] long key)
        {
            // Filtering the list query means the authentication check still runs, and a key with
            // no match gives an empty result.
            return System.Web.Http.SingleResult.Create(GetFrameMaterials().Where(i => i.ID.Equals(key)));
        }
    }
}
