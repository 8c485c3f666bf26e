/*
 * Handles create, full replace and partial update of supplier records over OData. Every verb
 * funnels into ProcessRequest, which authorizes the caller, validates, copies the model onto a
 * SUPPLIER entity through Transfer and hands it to SaveChangesAsync. For POST the model is the
 * request body. For PUT and PATCH the stored row is first turned into a model by Transform, the
 * Delta is applied to that model, and the merged result is validated and copied back. Validation
 * failures surface as a BadRequest built from the inherited error field.
 */
using Microsoft.AspNet.OData;
using Newtonsoft.Json;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Common.ErrorHandling;
using Common.Utils.Http;

namespace SolneLia.Controllers
{
    public class SupplierController : BaseODataController
    {
        public async Task<IHttpActionResult> Post(SupplierModel model)
        {
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<SupplierModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<SupplierModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false at the first failed check. The identifier checks run only on POST. PUT
        /// passes null for the changed names, like POST, while PATCH passes the names the delta
        /// changed.
        /// </summary>
        private bool ModelIsValid(SupplierModel model, IEnumerable<string> changedPropertyNames, HttpMethodType method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                if (ValueIsMissing("IDENTIFIER", model.IDENTIFIER, changedPropertyNames)) return false;
                // Normalizes before the uniqueness and length checks, so " ab12 " is tested and
                // later stored as "AB12". The trimmed value must be at most 10 characters.
                model.IDENTIFIER = model.IDENTIFIER.Trim().ToUpper();
                // Exact match against stored identifiers, which POST through this controller saves
                // already uppercased.
                if (ValueExists("IDENTIFIER", db.SUPPLIERs.Any(u => u.IDENTIFIER.Equals(model.IDENTIFIER)),
                    changedPropertyNames)) return false;
                if (ValueIsTooLong("IDENTIFIER", model.IDENTIFIER, 10, changedPropertyNames)) return false;
            }

            // NAME is required on every verb. For PUT and PATCH it is the merged value, so a PATCH
            // that omits NAME passes with the stored name.
            if (ValueIsMissing("NAME", model.NAME, changedPropertyNames)) return false;

            return true;
        }

        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<SupplierModel> delta,
            SupplierModel model, HttpMethodType method)
        {
            // Authorization runs before any body or database work.
            AuthenticateUser(ApiResource.Suppliers, method);

            // Stays a fresh entity for POST; PUT and PATCH replace it with the loaded row.
            var supplier = new SUPPLIER();

            switch (method)
            {
                case HttpMethodType.POST:
                {
                    // --------- Validate
                    if (RequestIsInvalid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    // The thrown error reads the inherited error field, which the failing check
                    // leaves behind.
                    if (!ModelIsValid(model, null, method)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // --------- Transfer
                    Transfer(model, supplier, method);
                    db.SUPPLIERs.Add(supplier);
                    break;
                }
                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                {
                    // --------- Validate
                    if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    db.Configuration.LazyLoadingEnabled = true;
                    supplier = await db.SUPPLIERs.FindAsync(key).ConfigureAwait(false);
                    // An unknown key returns 404 before the lock check or validation.
                    if (supplier == null) return NotFound();
                    await CheckRecordIsLockedAsync("SUPPLIER", key).ConfigureAwait(false);

                    // Starting from the stored values lets the Delta layer the request on top of
                    // them.
                    model = Transform(supplier);

                    // Delta.Put resets properties absent from the body to their defaults, while
                    // Patch copies only the sent ones. A PUT carrying only FAX therefore leaves
                    // NAME null and fails validation, while the same PATCH keeps the stored NAME.
                    if (method.Equals(HttpMethodType.PUT)) delta.Put(model);
                    else delta.Patch(model);

                    if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), method)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // --------- Transfer
                    Transfer(model, supplier, method);
                    break;
                }
            }

            // For POST the key passed on is 0.
            return await SaveChangesAsync(key, supplier, method).ConfigureAwait(false);
        }

        /// <summary>
        /// Carries only the client-editable columns. Audit and catalogue fields are not in the
        /// model, so edits leave them as they are on the entity.
        /// </summary>
        private SupplierModel Transform(SUPPLIER supplier)
        {
            return new SupplierModel
            {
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
                GENERAL_EMAIL = supplier.GENERAL_EMAIL,
                GENERAL_WEB = supplier.GENERAL_WEB
            };
        }

        /// <summary>
        /// The identifier, add-audit fields and catalogue defaults are written only on POST, so an
        /// IDENTIFIER sent with PUT or PATCH never reaches the entity. Edits only stamp the
        /// edited-by fields.
        /// </summary>
        private void Transfer(SupplierModel supplierServiceModel, SUPPLIER supplier,
            HttpMethodType method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                supplier.IDENTIFIER = supplierServiceModel.IDENTIFIER;
                supplier.DATE_ADDED = GetLanlazoAddEditDate();
                supplier.USER_ADDED = Username;
                supplier.USER_EDITED = null;
                supplier.DATE_EDITED = null;
                supplier.ECAT_SELL_PERCENT = default(double);
                supplier.ECAT_SELL_AMOUNT = default(decimal);
                supplier.IMPORT_FRAME_DISPLAY = false;
                supplier.IMPORT_SUN_DISPLAY = false;
                supplier.UPDATE_LENS_SELLINC_CATALOGUE = false;
                supplier.UPDATE_LENS_DESCRIPTION_CATALOGUE = false;
            }
            else
            {
                supplier.DATE_EDITED = GetLanlazoAddEditDate();
                supplier.USER_EDITED = Username;
            }

            supplier.NAME = supplierServiceModel.NAME;
            supplier.ABN = supplierServiceModel.ABN;
            supplier.ADDRESS = supplierServiceModel.ADDRESS;
            supplier.CONTACT = supplierServiceModel.CONTACT;
            supplier.FAX = supplierServiceModel.FAX;
            supplier.GENERAL_EMAIL = supplierServiceModel.GENERAL_EMAIL;
            supplier.GENERAL_WEB = supplierServiceModel.GENERAL_WEB;
            supplier.NAME = supplierServiceModel.NAME;
            supplier.ORDER_EMAIL = supplierServiceModel.ORDER_EMAIL;
            supplier.ORDER_WEB = supplierServiceModel.ORDER_WEB;
            supplier.POSTCODE = supplierServiceModel.POSTCODE;
            // STATE and SUBURB are trimmed and uppercased with null kept as null, so " vic " is
            // stored as "VIC".
            supplier.STATE = supplierServiceModel.STATE?.Trim().ToUpper();
            supplier.SUBURB = supplierServiceModel.SUBURB?.Trim().ToUpper();
            supplier.TELEPHONE1 = supplierServiceModel.TELEPHONE1;
            supplier.TELEPHONE2 = supplierServiceModel.TELEPHONE2;
        }

        internal override bool ResourceExists(long key)
        {
            return db.SUPPLIERs.Any(e => e.ID == key);
        }

        internal override long GetRecordId(object record)
        {
            // Throws InvalidCastException if given anything but a SUPPLIER.
            return ((SUPPLIER) record).ID;
        }
    }
}
