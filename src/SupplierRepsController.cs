/*
 * Exposes supplier representatives as a queryable OData collection, plus navigation from a rep to
 * its supplier.
 */
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Newtonsoft.Json;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class SupplierRepsController : BaseODataController
    {
        public IQueryable<SupplierRepsModel> GetSupplierReps()
        {
            AuthenticateUser(ApiResource.SupplierReps);

            return GetSupplierRepsData();
        }

        /// <summary>
        /// Builds the projection without authorization so other controllers, such as
        /// SuppliersController, can reuse it. A null RATING reads as 0.
        /// </summary>
        internal IQueryable<SupplierRepsModel> GetSupplierRepsData()
        {
            return db.SUPPLIER_REP.Select(supplierRep => new SupplierRepsModel
            {
                ID = supplierRep.ID,
                DATE_ADDED = supplierRep.DATE_ADDED,
                DATE_EDITED = supplierRep.DATE_EDITED,
                EMAIL = supplierRep.EMAIL,
                FIRST_NAME = supplierRep.FIRST_NAME,
                PHONE = supplierRep.PHONE,
                RATING = (int) (supplierRep.RATING ?? 0),
                SUPPLIER_ID = supplierRep.SUPPLIER_ID,
                SURNAME = supplierRep.SURNAME,
                USER_ADDED = supplierRep.USER_ADDED,
                USER_EDITED = supplierRep.USER_EDITED
            });
        }

        public SingleResult<SupplierRepsModel> Get([FromODataUri] long key)
        {
            // Goes through GetSupplierReps, so the SupplierReps authorization applies to single
            // reads too.
            return SingleResult.Create(GetSupplierReps().Where(sr => sr.ID.Equals(key)));
        }

        public SingleResult<SuppliersModel> GetSupplier([FromODataUri] long key)
        {
            AuthenticateUser(ApiResource.Suppliers);

            // A missing rep and a null SUPPLIER_ID both yield 0, and the supplier query then
            // filters on ID 0.
            long supplierId = db.SUPPLIER_REP.Where(sr => sr.ID.Equals(key)).Select(sr => sr.SUPPLIER_ID)
                .FirstOrDefault() ?? 0;
            using (var suppliersController = new SuppliersController())
            {
                // Reuses SuppliersController's projection, so a supplier with an empty IDENTIFIER
                // is excluded here too.
                return SingleResult.Create(suppliersController.GetSuppliersData()
                    .Where(s => s.ID.Equals(supplierId)));
            }
        }
    }
}
