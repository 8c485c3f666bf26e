/*
 * Serves frame constructions read-only over OData as projections of ID, IDENTIFIER and NAME, with
 * a single-item lookup built on the list query.
 */
using SolneLia.Models;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using System;
using System.Linq;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class FrameConstructionsController : BaseODataController
    {

        // GET FrameConstructions
        public IQueryable<FrameConstructionsModel> GetFrameConstructions()
        {
            AuthenticateUser(ApiResource.FrameConstructions, HttpMethodType.GET);

            // The query is returned unexecuted, so OData query options are composed onto it before
            // it reaches the database.
            return from fc in db.FRAMECONSTRUCTIONs
                   select new FrameConstructionsModel
                   {
                       ID = fc.ID,
                       IDENTIFIER = fc.IDENTIFIER,
                       NAME = fc.NAME
                   };
        }

        public System.Web.Http.SingleResult<FrameConstructionsModel> Get([FromODataUri] long key)
        {
            // Reusing the list query keeps its authentication check and projection, and an unknown
            // key gives an empty result.
            return System.Web.Http.SingleResult.Create(GetFrameConstructions().Where(i => i.ID.Equals(key)));
        }
    }
}
