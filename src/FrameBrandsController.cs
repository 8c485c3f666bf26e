/*
 * Exposes frame brands as a query joined with their suppliers, so each result carries the
 * supplier's numeric ID in place of its identifier. The single-brand and supplier lookups build on
 * that query.
 */
using System.Web.Http;
using System.Linq;
using SolneLia.Models;
using Microsoft.AspNet.OData;
using Common.Utils.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class FrameBrandsController : BaseODataController
    {
        public IQueryable<FrameBrandsModel> GetFrameBrands()
        {
            AuthenticateUser(ApiResource.FrameBrands, HttpMethodType.GET);

            return GetFrameBrandsData();
        }

        internal IQueryable<FrameBrandsModel> GetFrameBrandsData()
        {
            // The inner join drops any brand whose SUPPLIER_IDENTIFIER matches no supplier.
            // Results are ordered by brand ID, and a null DOWNLOAD reads as false.
            return db.FRAMEBRANDS.Join(db.SUPPLIERs, fb => fb.SUPPLIER_IDENTIFIER, s => s.IDENTIFIER, (fb, s) => new { fb, s }).OrderBy(h => h.fb.ID).Select(g => new FrameBrandsModel()
            {
                ID = g.fb.ID,
                DATE_ADDED = g.fb.DATE_ADDED,
                DATE_EDITED = g.fb.DATE_EDITED,
                DOWNLOAD = g.fb.DOWNLOAD ?? false,
                IDENTIFIER = g.fb.IDENTIFIER,
                SUPPLIER_ID = g.s.ID,
                USER_ADDED = g.fb.USER_ADDED,
                USER_EDITED = g.fb.USER_EDITED
            });
        }

        public SingleResult<FrameBrandsModel> Get([FromODataUri] long key)
        {
            // Goes through GetFrameBrands, so it is authorised against the FrameBrands resource.
            return SingleResult.Create(GetFrameBrands().Where(i => i.ID.Equals(key)));
        }

        public SingleResult<SuppliersModel> GetSupplier([FromODataUri] long key)
        {
            AuthenticateUser(ApiResource.Suppliers, HttpMethodType.GET);

            // An unknown brand key gives a null SUPPLIER_ID, which GetValueOrDefault turns into 0
            // before the supplier filter.
            var supplierId = GetFrameBrandsData().Where(fb => fb.ID.Equals(key)).Select(fb => fb.SUPPLIER_ID).FirstOrDefault().GetValueOrDefault();

            using (var c = new SuppliersController())
            {
                var result = c.GetSuppliersData().Where(s => s.ID.Equals(supplierId));
                return SingleResult.Create(result);
            }
        }
    }
}
