/*
 * Exposes suppliers as queryable OData collections, along with navigations to their reps, frame
 * brands and contact lens brands. Each navigation authorizes against the target resource rather
 * than Suppliers. It then borrows the owning controller's query and filters it by SUPPLIER_ID.
 */
using Microsoft.AspNet.OData;
using Newtonsoft.Json;
using SolneLia.Models;
using System.Linq;
using System.Web.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class SuppliersController : BaseODataController
    {
        // ========================================================
        //
        // SUPPLIERS
        //
        // ========================================================
        public IQueryable<SuppliersModel> GetSuppliers()
        {
            AuthenticateUser(ApiResource.Suppliers);

            return GetSuppliersData();
        }

        internal IQueryable<SuppliersModel> GetSuppliersData()
        {
            // Rows with a null or empty IDENTIFIER are left out everywhere this projection is
            // used, including Get and the rep-to-supplier navigation. The result is returned as a
            // deferred query.
            return db.SUPPLIERs.Where(supplier => !string.IsNullOrEmpty(supplier.IDENTIFIER))
                .Select(supplier => new SuppliersModel
                {
                    ID = supplier.ID,
                    DATE_ADDED = supplier.DATE_ADDED,
                    DATE_EDITED = supplier.DATE_EDITED,
                    ABN = supplier.ABN,
                    ADDRESS = supplier.ADDRESS,
                    CONTACT = supplier.CONTACT,
                    FAX = supplier.FAX,
                    IDENTIFIER = supplier.IDENTIFIER,
                    NAME = supplier.NAME,
                    ORDER_EMAIL = supplier.ORDER_EMAIL,
                    ORDER_WEB = supplier.ORDER_WEB,
                    POSTCODE = supplier.POSTCODE,
                    STATE = supplier.STATE,
                    SUBURB = supplier.SUBURB,
                    TELEPHONE1 = supplier.TELEPHONE1,
                    TELEPHONE2 = supplier.TELEPHONE2,
                    USER_ADDED = supplier.USER_ADDED,
                    USER_EDITED = supplier.USER_EDITED,
                    GENERAL_EMAIL = supplier.GENERAL_EMAIL,
                    GENERAL_WEB = supplier.GENERAL_WEB
                });
        }

        public SingleResult<SuppliersModel> Get([FromODataUri] long key)
        {
            // Built on GetSuppliers, so a supplier without an IDENTIFIER gives an empty result
            // even though the row exists.
            return SingleResult.Create(GetSuppliers().Where(s => s.ID.Equals(key)));
        }

        public IQueryable<SupplierRepsModel> GetSupplierReps([FromODataUri] long key)
        {
            AuthenticateUser(ApiResource.SupplierReps);

            using (var supplierRepsController = new SupplierRepsController())
            {
                // A null SUPPLIER_ID is compared as 0, so reps without a supplier match only key
                // 0.
                return supplierRepsController.GetSupplierRepsData().Where(e => (e.SUPPLIER_ID ?? 0).Equals(key));
            }
        }

        public IQueryable<FrameBrandsModel> GetFrameBrands([FromODataUri] long key)
        {
            AuthenticateUser(ApiResource.FrameBrands);

            using (var frameBrandsController = new FrameBrandsController())
            {
                // Applies the same null-as-0 filter as the reps navigation, here to frame brands.
                return frameBrandsController.GetFrameBrandsData().Where(e => (e.SUPPLIER_ID ?? 0).Equals(key));
            }
        }

        public IQueryable<ContactLensBrandsModel> GetContactLensBrands([FromODataUri] long key)
        {
            AuthenticateUser(ApiResource.ContactLensBrands);

            using (var contactLensBrandsController = new ContactLensBrandsController())
            {
                // Uses the public GetContactLensBrands query rather than a separate data method,
                // with the same null-as-0 filter.
                return contactLensBrandsController.GetContactLensBrands()
                    .Where(e => (e.SUPPLIER_ID ?? 0).Equals(key));
            }
        }
    }
}
