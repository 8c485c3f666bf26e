/*
 * Exposes frame brands over OData for create and update, each brand tied to a supplier through the
 * supplier's IDENTIFIER string rather than its numeric ID. Post validates the model, normalizes
 * its identifier and checks it for duplicates, then copies it into a new entity and saves. Put
 * builds a model from the stored entity, applies the delta and writes back. The same model
 * instance passes through ModelIsValidAsync and TransferAsync, so edits made during validation
 * reach the saved entity.
 */
using SolneLia.Models;
using Common.Utils.Http;
using Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.AspNet.OData;
using System.Data.Entity;
using SolneLia.Utils;


namespace SolneLia.Controllers
{
    public class FrameBrandController : BaseODataController
    {
        public async Task<IHttpActionResult> Post(FrameBrandModel model)
        {
            AuthenticateUser(ApiResource.FrameBrands, HttpMethodType.POST);

            if (RequestIsInvalid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // Key defaults to 0 here, so every supplier and identifier check in ModelIsValidAsync
            // runs, and model.IDENTIFIER is trimmed and uppercased in place.
            if (!await ModelIsValidAsync(model).ConfigureAwait(false))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // Validation has already confirmed the supplier exists, so the lock check normally
            // runs; a missing supplier gives 0 and skips it.
            var supplierId = (await db.SUPPLIERs.FindAsync(model.SUPPLIER_ID).ConfigureAwait(false))?.ID ?? 0;
            if (!supplierId.Equals(0))
                await CheckRecordIsLockedAsync("SUPPLIER", supplierId, "related Supplier").ConfigureAwait(false);

            var frameBrand = new FRAMEBRAND();
            await TransferAsync(model, frameBrand, HttpMethodType.POST).ConfigureAwait(false);

            db.FRAMEBRANDS.Add(frameBrand);
            // Key 0 is passed because the new row has no ID until it is saved.
            return await SaveChangesAsync(0, frameBrand, HttpMethodType.POST).ConfigureAwait(false);
        }

        // PUT FrameBrand(key)
        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<FrameBrandModel> delta)
        {
            AuthenticateUser(ApiResource.FrameBrands, HttpMethodType.PUT);

            if (RequestIsInvalid(delta))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            FRAMEBRAND frameBrand = await db.FRAMEBRANDS.FindAsync(key).ConfigureAwait(false);
            if (frameBrand == null)
                return NotFound();

            await CheckRecordIsLockedAsync("FRAMEBRANDS", key).ConfigureAwait(false);

            // The entity stores only the supplier's IDENTIFIER, so the supplier row is found by
            // that string; no match gives 0 and the lock check is skipped.
            var supplierId = (from s in db.SUPPLIERs
                              where s.IDENTIFIER.Equals(frameBrand.SUPPLIER_IDENTIFIER)
                              select s).FirstOrDefault()
                              ?.ID ?? 0;
            if (!supplierId.Equals(0))
                await CheckRecordIsLockedAsync("SUPPLIER", supplierId, "related Supplier").ConfigureAwait(false);

            // The delta is applied to a model built from the stored entity, so properties absent
            // from the request keep their current values.
            var model = Transfer(frameBrand);
            delta.Patch(model);

            // With a nonzero key, ModelIsValidAsync skips every check and returns true.
            if (!await ModelIsValidAsync(model, key: key).ConfigureAwait(false))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // For PUT, TransferAsync writes back only DOWNLOAD plus the edit stamp, so patched
            // IDENTIFIER or SUPPLIER_ID values are not stored.
            await TransferAsync(model, frameBrand, HttpMethodType.PUT).ConfigureAwait(false);
            return await SaveChangesAsync(key, frameBrand, HttpMethodType.PUT).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false at the first failed check and leaves reporting to the ValueIsMissing,
        /// ValueIsNotFound and ValueExists helpers, which also receive changedPropertyNames (null
        /// by default).
        /// </summary>
        private async Task<bool> ModelIsValidAsync(FrameBrandModel model, IEnumerable<string> changedPropertyNames = null, long key = 0)
        {
            if (key.Equals(0))
            {
                if (ValueIsMissing("SUPPLIER_ID", model.SUPPLIER_ID, changedPropertyNames))
                    return false;

                // .Value is reached only after ValueIsMissing has returned false for SUPPLIER_ID.
                var supplier = await db.SUPPLIERs.FindAsync(model.SUPPLIER_ID.Value).ConfigureAwait(false);
                var supplierIdentifier = supplier?.IDENTIFIER;

                if (ValueIsNotFound("SUPPLIER_ID", supplierIdentifier != null, changedPropertyNames))
                    return false;

                if (ValueIsMissing("IDENTIFIER", model.IDENTIFIER, changedPropertyNames))
                    return false;

                // Normalizing before the duplicate query means " rb " is stored and compared as
                // "RB", so it collides with an existing "RB".
                model.IDENTIFIER = model.IDENTIFIER.Trim().ToUpper();
                // Duplicates count only within the same supplier, and a stored null
                // SUPPLIER_IDENTIFIER is compared as an empty string.
                if (ValueExists(
                    "IDENTIFIER",
                    db.FRAMEBRANDS.Any(u =>
                       u.IDENTIFIER.Equals(model.IDENTIFIER)
                       && (u.SUPPLIER_IDENTIFIER ?? "").Equals(supplierIdentifier)),
                    changedPropertyNames))
                    return false;
            }

            return true;
        }

        private FrameBrandModel Transfer(FRAMEBRAND frameBrand)
        {
            // SUPPLIER_ID is null when no supplier has the stored identifier, and a null DOWNLOAD
            // becomes false.
            return new FrameBrandModel
            {
                // copy from frame
                IDENTIFIER = frameBrand.IDENTIFIER,
                // find
                SUPPLIER_ID = (from s in db.SUPPLIERs
                               where s.IDENTIFIER.Equals(frameBrand.SUPPLIER_IDENTIFIER)
                               select s).FirstOrDefault()
                                ?.ID, // nullable,
                DOWNLOAD = frameBrand.DOWNLOAD.GetValueOrDefault()
            };
        }

        private async Task TransferAsync(FrameBrandModel frameBrandModel, FRAMEBRAND frameBrand, HttpMethodType method)
        {
            // New records get the add stamp from GetLanlazoAddEditDate, cleared edit fields,
            // CATALOGUE set to false and a SUPPLIER_IDENTIFIER looked up again from SUPPLIER_ID.
            // Edits get a local-time string formatted with milliseconds.
            if (method.Equals(HttpMethodType.POST))
            {
                frameBrand.DATE_ADDED = GetLanlazoAddEditDate();
                frameBrand.USER_ADDED = Username;
                frameBrand.USER_EDITED = null;
                frameBrand.DATE_EDITED = null;
                frameBrand.CATALOGUE = false;
                // copy from frameModel
                frameBrand.IDENTIFIER = frameBrandModel.IDENTIFIER;
                // find
                frameBrand.SUPPLIER_IDENTIFIER = (await db.SUPPLIERs.FindAsync(frameBrandModel.SUPPLIER_ID.Value).ConfigureAwait(false))?.IDENTIFIER;
            }
            else
            {
                frameBrand.DATE_EDITED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                frameBrand.USER_EDITED = Username;
            }

            // copy from frameModel
            frameBrand.DOWNLOAD = frameBrandModel.DOWNLOAD;
        }

        internal override bool ResourceExists(long key)
        {
            return db.FRAMEBRANDS.Any(e => e.ID.Equals(key));
        }

        /// <summary>
        /// The cast throws InvalidCastException for any record that is not a FRAMEBRAND.
        /// </summary>
        internal override long GetRecordId(object record)
        {
            return ((FRAMEBRAND)record).ID;
        }
    }
}
