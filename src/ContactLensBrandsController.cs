using System.Linq;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Read-only list of the contact lenses (the brands a supplier carries), guarded by permission
    /// "018".
    /// </summary>
    public class ContactLensBrandsController : BaseODataController
    {
        // GET /ContactLensBrands
        /// <summary>
        /// Gets the contact lenses with the ID of their supplier; OData query options apply. The
        /// verb is given, as SuppliersController calls this on a controller made without a request.
        /// </summary>
        public IQueryable<ContactLensBrandsModel> GetContactLensBrands()
        {
            AuthenticateUser(ApiResource.ContactLensBrands, HttpMethodType.GET);

            // A left join: a lens whose supplier identifier matches no supplier keeps a null
            // SUPPLIER_ID.
            return (from cl in db.CONTACTLENSES
                    join s in db.SUPPLIERs on cl.SUPPLIER_IDENTIFIER equals s.IDENTIFIER into suppliers
                    from s in suppliers.DefaultIfEmpty()
                    orderby cl.ID
                    select new ContactLensBrandsModel
                    {
                        ID = cl.ID,
                        BARCODE = cl.BARCODE,
                        DESCRIPTION = cl.DESCRIPTION,
                        SUPPLIER_STOCK_CODE = cl.SUPPLIER_STOCK_CODE,
                        SUPPLIER_ID = (long?) s.ID
                    });
        }
    }
}
