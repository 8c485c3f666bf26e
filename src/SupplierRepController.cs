/*
 * Handles create, full replace and partial update of supplier representatives, each tied to a
 * parent supplier. ProcessRequest authorizes, validates, checks record locks on the rep and its
 * parent supplier, copies the model onto a SUPPLIER_REP through Transfer and saves. For PUT and
 * PATCH the stored row is converted to a model, the Delta is applied, and the merged model is
 * validated before being copied back.
 */
using System.Threading.Tasks;
using Common.ErrorHandling;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using Newtonsoft.Json;
using SolneLia.Models;
using SolneLia.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public class SupplierRepController : BaseODataController
    {
        public async Task<IHttpActionResult> Post(SupplierRepModel model)
        {
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<SupplierRepModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<SupplierRepModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops at the first failure. The supplier reference must be present and must match an
        /// existing SUPPLIER row. FIRST_NAME is checked with no changed-name list on every verb.
        /// </summary>
        private bool ModelIsValid(SupplierRepModel model, IEnumerable<string> changedPropertyNames)
        {
            if (ValueIsMissing("SUPPLIER_ID", model.SUPPLIER_ID, changedPropertyNames)) return false;
            if (ValueIsNotFound("SUPPLIER_ID", db.SUPPLIERs.Any(b => b.ID.Equals(model.SUPPLIER_ID.Value)),
                changedPropertyNames)) return false;
            if (ValueIsMissing("FIRST_NAME", model.FIRST_NAME, null)) return false;
            // RATING must fall in 0 to 10 inclusive, so 10 passes while 11 or -1 fails. This check
            // sets error itself because it uses no inherited helper.
            if (model.RATING < 0 || model.RATING > 10)
            {
                error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("RATING", null));
                return false;
            }

            return true;
        }


        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<SupplierRepModel> delta,
            SupplierRepModel model, HttpMethodType method)
        {
            AuthenticateUser(ApiResource.SupplierReps, method);

            var supplierRep = new SUPPLIER_REP();

            switch (method)
            {
                case HttpMethodType.POST:
                {
                    // --------- Validate
                    if (RequestIsInvalid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    if (!ModelIsValid(model, null)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    
                    // GetValueOrDefault maps a null SUPPLIER_ID to 0, which skips this check.
                    // Otherwise the parent supplier's lock is checked, labelled as the related
                    // Supplier.
                    if (!model.SUPPLIER_ID.GetValueOrDefault().Equals(0))
                        await CheckRecordIsLockedAsync("SUPPLIER", model.SUPPLIER_ID.Value, "related Supplier").ConfigureAwait(false);
                    
                    // --------- Transfer
                    Transfer(model, supplierRep, method);
                    db.SUPPLIER_REP.Add(supplierRep);
                    break;
                }
                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                {
                    // --------- Validate
                    if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    supplierRep = await db.SUPPLIER_REP.FindAsync(key).ConfigureAwait(false);
                    if (supplierRep == null) return NotFound();
                    // Both the rep and the supplier it currently points to are lock-checked. The
                    // check uses the stored SUPPLIER_ID, before the delta is applied.
                    await CheckRecordIsLockedAsync("SUPPLIER_REP", key).ConfigureAwait(false);

                    if (supplierRep.SUPPLIER_ID != null)
                        await CheckRecordIsLockedAsync("SUPPLIER", (long) supplierRep.SUPPLIER_ID,
                            "related Supplier").ConfigureAwait(false);

                    model = Transform(supplierRep);
                    // Put resets unsent properties to defaults and Patch copies only the sent
                    // ones, so a PUT without RATING yields a rating of 0.
                    if (method.Equals(HttpMethodType.PUT)) delta.Put(model);
                    else delta.Patch(model);

                    // Unlike SupplierController, the delta's changed names are passed for PUT as
                    // well as PATCH.
                    if (!ModelIsValid(model, delta?.GetChangedPropertyNames())) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // --------- Transfer
                    Transfer(model, supplierRep, method);
                    break;
                }
            }

            return await SaveChangesAsync(key, supplierRep, method).ConfigureAwait(false);
        }

        /// <summary>
        /// A null stored RATING becomes 0, which lies within the allowed range.
        /// </summary>
        private SupplierRepModel Transform(SUPPLIER_REP supplierRep)
        {
            return new SupplierRepModel
            {
                EMAIL = supplierRep.EMAIL,
                FIRST_NAME = supplierRep.FIRST_NAME,
                PHONE = supplierRep.PHONE,
                RATING = (int) supplierRep.RATING.GetValueOrDefault(),
                SUPPLIER_ID = supplierRep.SUPPLIER_ID,
                SURNAME = supplierRep.SURNAME
            };
        }

        /// <summary>
        /// SUPPLIER_ID is written only on POST, so an edit cannot move a rep to another supplier,
        /// even though ModelIsValid checks the new value.
        /// </summary>
        private void Transfer(SupplierRepModel supplierRepModel, SUPPLIER_REP supplierRep, HttpMethodType method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                supplierRep.DATE_ADDED = GetLanlazoAddEditDate();
                supplierRep.USER_ADDED = Username;
                supplierRep.USER_EDITED = null;
                supplierRep.DATE_EDITED = null;
                supplierRep.SUPPLIER_ID = supplierRepModel.SUPPLIER_ID;
            }
            else
            {
                supplierRep.DATE_EDITED = GetLanlazoAddEditDate();
                supplierRep.USER_EDITED = Username;
            }

            supplierRep.EMAIL = supplierRepModel.EMAIL;
            supplierRep.FIRST_NAME = supplierRepModel.FIRST_NAME;
            supplierRep.PHONE = supplierRepModel.PHONE;
            supplierRep.RATING = supplierRepModel.RATING;
            supplierRep.SURNAME = supplierRepModel.SURNAME;
        }

        internal override bool ResourceExists(long key)
        {
            return db.SUPPLIER_REP.Any(e => e.ID == key);
        }

        internal override long GetRecordId(object record)
        {
            // Throws InvalidCastException for anything but a SUPPLIER_REP.
            return ((SUPPLIER_REP) record).ID;
        }
    }
}
