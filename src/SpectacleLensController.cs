/*
 * Handles OData create, full-replace and partial-update requests for spectacle lens stock items.
 * Each entry point goes through ProcessRequest. ProcessRequest authenticates the caller, builds or
 * loads a SPECLENS entity, validates a SpectacleLensModel against database tables and reference
 * codes in ModelIsValid, and copies it onto the entity with TransferAsync. TransferAsync also
 * keeps one SPECLENSES_BRANCH row per branch, applies branch prices and stock levels, adds QOH
 * audit rows, and creates, updates or deletes add-ons. SaveChangesAsync then saves inside one
 * database transaction and turns tracked changes into labelled stock-transaction descriptions
 * through GetPropertyApplicationNames. The inherited error field is read by every validation throw
 * and written by SaveChangesAsync when a save fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;
using System.Net;
using Microsoft.AspNet.OData;
using Common.Utils.Http;
using Common.Utils;
using Common.ReferenceData;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Uses db, Username and error from its base class and adds only write endpoints for spectacle
    /// lenses; all three endpoints share ProcessRequest.
    /// </summary>
    public class SpectacleLensController : StockItemBaseODataController
    {
        // POST: odata/SpectacleLenses
        public async Task<IHttpActionResult> Post(SpectacleLensModel model)
        {
            // A new item has no key yet, so default(long), that is 0, is passed; ModelIsValid and
            // SaveChangesAsync treat key 0 as a creation.
            return await ProcessRequest(default(long), null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        // PUT: odata/SpectacleLenses(5)
        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<SpectacleLensModel> delta)
        {
            // Delta.Put is applied later, so properties missing from the body are reset to their
            // defaults rather than kept from the stored row.
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        // PATCH: odata/SpectacleLenses(5)
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<SpectacleLensModel> delta)
        {
            // Both PATCH and MERGE verbs reach here; only the properties present in the delta
            // replace the stored values.
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// POST supplies model and no delta; PUT and PATCH supply a key and a delta, and model is
        /// rebuilt from the stored row. Returns NotFound for an unknown key and throws an OData
        /// BadRequest when the request or the model fails its checks. Otherwise it returns whatever
        /// SaveChangesAsync produces.
        /// </summary>
        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<SpectacleLensModel> delta, SpectacleLensModel model, HttpMethodType method)
        {
            // Authorisation for this resource and verb is checked before anything is read or
            // changed.
            AuthenticateUser(ApiResource.SpectacleLenses, method);

            // For POST this new entity is filled and added; for PUT and PATCH it is replaced by
            // the tracked row found below.
            SPECLENS spectacleLens = new SPECLENS();

            switch (method)
            {
                case HttpMethodType.POST:
                    // The throw reads error.Code and error.Message, so a failed check has to leave
                    // the inherited error field describing the problem.
                    if (RequestIsInvalid(model))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // Null changed names and key 0 make every rule apply as for a new item,
                    // including the barcode rule.
                    if (!ModelIsValid(model, null, default(long)))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // TransferAsync runs before Add, so the branch rows and add-ons it attaches to
                    // the new entity are inserted together with it.
                    await TransferAsync(model, spectacleLens, method).ConfigureAwait(false);

                    // Persist new
                    db.SPECLENSES.Add(spectacleLens);
                    break;
                case HttpMethodType.PUT:
                // PUT and PATCH share the lookup, merge, validation and copy; they differ only in
                // how the delta is applied and which names reach ModelIsValid.
                case HttpMethodType.PATCH:
                    if (RequestIsInvalid(delta))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // Required for .Put and .Patch so that navigation property is updated
                    db.Configuration.LazyLoadingEnabled = true;

                    // Lookup existing
                    spectacleLens = await db.SPECLENSES.FindAsync(key).ConfigureAwait(false);

                    // An unknown key ends the request here, before the lock check or any change.
                    if (spectacleLens == null)
                        return NotFound();

                    // Called with the table name and key once the row is known to exist and before
                    // anything on it is changed.
                    await CheckRecordIsLockedAsync("SPECLENSES", key).ConfigureAwait(false);

                    // The delta is merged onto a model built from the stored row rather than onto
                    // the entity, so validation sees the full resulting state. Example: a PATCH
                    // that changes only DESCRIPTION yields a model holding every other stored
                    // value plus the new DESCRIPTION.
                    model = Transform(spectacleLens);

                    // Parse deltas
                    if (method.Equals(HttpMethodType.PUT))
                        delta.Put(model);
                    else
                        delta.Patch(model);

                    // PUT passes null so that every field is judged; PATCH passes the names the
                    // delta changed, which the check helpers receive. The key is non-zero here, so
                    // the barcode rule in ModelIsValid is skipped.
                    if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), key))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // Writes the merged model back onto the tracked entity; edit stamps are set
                    // instead of add stamps because method is not POST.
                    await TransferAsync(model, spectacleLens, method).ConfigureAwait(false);
                    break;
            }

            // Both branches reach this call; key is 0 for POST, which SaveChangesAsync uses to
            // label the change as a creation.
            return await SaveChangesAsync(key, spectacleLens, method).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false at the first rule that fails, so a model with several problems reports
        /// only the first in this fixed order. Key 0 means a new item, and any other key is the
        /// lens being updated.
        /// </summary>
        private bool ModelIsValid(SpectacleLensModel model, IEnumerable<string> changedPropertyNames, long key)
        {
            if (key.Equals(default(long)))
            {
                // Normalised only on create, and TransferAsync copies BARCODE only on POST, so an
                // item's barcode is set once. Example: " ab12 " becomes "AB12" before it is
                // checked.
                model.BARCODE = model.BARCODE?.Trim().ToUpper();

                if (BarcodeIsInvalid(model.BARCODE, changedPropertyNames))
                    return false;
            }
            else
            {
                // On update a named branch must exist, because TransferAsync later picks that
                // branch's row with First; on create the identifier is not checked, since
                // BRANCH_INFO then applies to every branch.
                if (model.BRANCH_INFO != null && !string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER))
                {
                    if (ValueIsNotFound("BRANCH_INFO.BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER))))
                        return false;
                }
            }

            // DESCRIPTION, category and supplier are required, and category and supplier must also
            // match an IDENTIFIER in their tables; each presence check runs before its lookup.
            if (ValueIsMissing("DESCRIPTION", model.DESCRIPTION, changedPropertyNames))
                return false;

            if (ValueIsMissing("CATEGORY_IDENTIFIER", model.CATEGORY_IDENTIFIER, changedPropertyNames))
                return false;

            if (ValueIsNotFound("CATEGORY_IDENTIFIER", db.ITEMCATEGORies.Any(b => b.IDENTIFIER.Equals(model.CATEGORY_IDENTIFIER)), changedPropertyNames))
                return false;

            if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER, changedPropertyNames))
                return false;

            if (ValueIsNotFound("SUPPLIER_IDENTIFIER", db.SUPPLIERs.Any(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), changedPropertyNames))
                return false;

            // One reference-code controller serves every code lookup below and is disposed when
            // validation ends, early returns included.
            using (var referenceCodeController = new StaticReferenceCodeController())
            {
                // Optional codes are checked only when given; a blank or null value passes without
                // any lookup.
                if (!string.IsNullOrWhiteSpace(model.STOCKGRIND))
                {
                    if (ValueIsNotAllowed("STOCKGRIND", referenceCodeController.GetSpectacleLensStockGrind(model.STOCKGRIND).Any(), changedPropertyNames))
                        return false;
                }

                if (!string.IsNullOrWhiteSpace(model.MATERIAL))
                {
                    if (ValueIsNotAllowed("MATERIAL", referenceCodeController.GetSpectacleLensMaterials(model.MATERIAL).Any(), changedPropertyNames))
                        return false;
                }

                if (!string.IsNullOrWhiteSpace(model.LENSTYPE))
                {
                    if (ValueIsNotAllowed("LENSTYPE", referenceCodeController.GetSpectacleLensTypes(model.LENSTYPE).Any(), changedPropertyNames))
                        return false;
                }

                // INSTITUTION_IDENTIFIER is matched against the INSTITUTIONS table rather than the
                // reference codes.
                if (!string.IsNullOrWhiteSpace(model.INSTITUTION_IDENTIFIER))
                {
                    if (ValueIsNotFound("INSTITUTION_IDENTIFIER", db.INSTITUTIONS.Any(b => b.IDENTIFIER.Equals(model.INSTITUTION_IDENTIFIER)), changedPropertyNames))
                        return false;
                }
                
                if (!string.IsNullOrWhiteSpace(model.OPTILINKGROUP))
                {
                    if (ValueIsNotAllowed("OPTILINKGROUP", referenceCodeController.GetOptilinkLensGroups(model.OPTILINKGROUP).Any(), changedPropertyNames))
                        return false;
                }

                // Add-ons are checked one by one, and the first bad entry fails the whole request.
                if (model.ADDONS != null)
                {
                    foreach (var addOn in model.ADDONS)
                    {
                        // OPERATION must be present before it is compared, since the checks below
                        // call Equals on it.
                        if (ValueIsMissing("ADDONS_INPUT.OPERATION", addOn.OPERATION))
                            return false;

                        // On create the allowed test is simply whether OPERATION is "C", since no
                        // stored add-on exists to update or delete; on update the code must be
                        // among the reference resource operations.
                        if (key.Equals(default(long)))
                        {
                            if (ValueIsNotAllowed("ADDONS_INPUT.OPERATION", addOn.OPERATION, addOn.OPERATION.Equals("C")))
                                return false;
                        }
                        else
                        {
                            if (ValueIsNotAllowed("ADDONS_INPUT.OPERATION", addOn.OPERATION, referenceCodeController.GetResourceOperations(addOn.OPERATION).Any()))
                                return false;
                        }

                        // A create needs a lookup ID that exists in SPECLENS_ADDON_LOOKUP, because
                        // TransferAsync builds the new add-on from that lookup's MULTI and SINGLE
                        // values.
                        if (addOn.OPERATION.Equals("C"))
                        {
                            if (ValueIsMissing("ADDONS_INPUT.SPECLENS_ADDON_LOOKUP_ID", addOn.SPECLENS_ADDON_DESCRIPTION_ID, "OPERATION: C"))
                                return false;

                            if (ValueIsNotFound("ADDONS_INPUT.SPECLENS_ADDON_LOOKUP_ID", addOn.SPECLENS_ADDON_DESCRIPTION_ID, db.SPECLENS_ADDON_LOOKUP.Any(s => s.ID.Equals(addOn.SPECLENS_ADDON_DESCRIPTION_ID))))
                                return false;
                        }
                        else
                        {
                            // Any other operation needs the ID of an add-on that already belongs
                            // to this lens. A null SPECLENSESID is read as 0, so it never matches
                            // a real key. Example: add-on 42 with SPECLENSESID 7 passes only when
                            // key is 7.
                            if (ValueIsMissing("ADDONS_INPUT.ID", addOn.ID, "OPERATION: " + addOn.OPERATION))
                                return false;

                            if (ValueIsNotFound("ADDONS_INPUT.ID", addOn.ID, db.SPECLENSADDONS.Any(s => s.ID.Equals(addOn.ID) && (s.SPECLENSESID ?? 0).Equals(key))))
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The model carries no BRANCH_INFO or ADDONS, so a PUT or PATCH delta is the only source
        /// for those.
        /// </summary>
        private static SpectacleLensModel Transform(SPECLENS spectacleLens)
        {
            // Maps ACCOUNT_DESCRIPTION1 to ACCOUNT_DESCRIPTION and copies the other stored fields
            // under the same names; ProcessRequest merges the delta onto the result.
            return new SpectacleLensModel()
            {
                DESCRIPTION = spectacleLens.DESCRIPTION,
                ACCOUNT_DESCRIPTION = spectacleLens.ACCOUNT_DESCRIPTION1,
                BARCODE = spectacleLens.BARCODE,
                BASE_CURVE = spectacleLens.BASE_CURVE,
                CATEGORY_IDENTIFIER = spectacleLens.CATEGORY_IDENTIFIER,
                CR_SURFACING_COAT1CODE = spectacleLens.CR_SURFACING_COAT1CODE,
                CR_SURFACING_COAT2CODE = spectacleLens.CR_SURFACING_COAT2CODE,
                CR_SURFACING_PRODUCTCODE = spectacleLens.CR_SURFACING_PRODUCTCODE,
                CR_SURFACING_TINTCODE = spectacleLens.CR_SURFACING_TINTCODE,
                DIAMETER = spectacleLens.DIAMETER,
                HIGHEST_SPH = spectacleLens.HIGHEST_SPH,
                HOYACOAT = spectacleLens.HOYACOAT,
                HOYACODE = spectacleLens.HOYACODE,
                HOYATINT = spectacleLens.HOYATINT,
                INSTITUTION_IDENTIFIER = spectacleLens.INSTITUTION_IDENTIFIER,
                IS_GST = spectacleLens.IS_GST,
                LENSTYPE = spectacleLens.LENSTYPE,
                LOWEST_SPH = spectacleLens.LOWEST_SPH,
                MATERIAL = spectacleLens.MATERIAL,
                MAX_CYL = spectacleLens.MAX_CYL,
                MULTI_HEALTH_FUND = spectacleLens.MULTI_HEALTH_FUND,
                NODAYSATLAB = spectacleLens.NODAYSATLAB,
                NOTES = spectacleLens.NOTES,
                NPO_MEMBER_DISCOUNT = spectacleLens.NPO_MEMBER_DISCOUNT,
                OPTILINKCODE = spectacleLens.OPTILINKCODE,
                OPTILINKGROUP = spectacleLens.OPTILINKGROUP,
                POLARISED = spectacleLens.POLARISED,
                REFACTIVE_INDEX = spectacleLens.REFACTIVE_INDEX,
                RXOFFICECODE = spectacleLens.RXOFFICECODE,
                SEG_SIZE = spectacleLens.SEG_SIZE,
                SHAMIRCODE = spectacleLens.SHAMIRCODE,
                SINGLE_HEALTH_FUND = spectacleLens.SINGLE_HEALTH_FUND,
                STOCKGRIND = spectacleLens.STOCKGRIND,
                SUPPLIER_IDENTIFIER = spectacleLens.SUPPLIER_IDENTIFIER,
                SUPPLIER_STOCK_CODE = spectacleLens.SUPPLIER_STOCK_CODE,
                SWISSCOAT_COAT1CODE = spectacleLens.SWISSCOAT_COAT1CODE,
                SWISSCOAT_COAT2CODE = spectacleLens.SWISSCOAT_COAT2CODE,
                SWISSCOAT_LENSCODE = spectacleLens.SWISSCOAT_LENSCODE,
                SWISSCOAT_TINTCODE = spectacleLens.SWISSCOAT_TINTCODE,
                TRANSITIONS = spectacleLens.TRANSITIONS,
                VISUSTORE_COMMERCIAL_CODE = spectacleLens.VISUSTORE_COMMERCIAL_CODE,
                WEB_ADDRESS = spectacleLens.WEB_ADDRESS,
                WINFITCODE = spectacleLens.WINFITCODE,
                WINLINX_ADD_CODE = spectacleLens.WINLINX_ADD_CODE,
                WINLINX_CODE = spectacleLens.WINLINX_CODE,
            };
        }

        /// <summary>
        /// Copies the validated model onto the entity and its child rows, and for POST also sets
        /// the add stamps, the barcode and fixed stock flags. The entity must be tracked or newly
        /// added, since branch rows, add-ons and audit rows are saved only through the context.
        /// </summary>
        private async Task TransferAsync(SpectacleLensModel model, SPECLENS spectacleLens, HttpMethodType method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                // Creation stamps are set and edit stamps cleared; CATALOG false and the spectacle
                // lens stock type are fixed for every item created here.
                spectacleLens.DATE_ADDED = GetLanlazoAddEditDate();
                spectacleLens.USER_ADDED = Username;
                spectacleLens.USER_EDITED = null;
                spectacleLens.DATE_EDITED = null;
                spectacleLens.BARCODE = model.BARCODE;
                spectacleLens.CATALOG = false;
                spectacleLens.STOCK_TYPE = (int)StockType.SpectacleLens;
            }
            else
            {
                // On update only the edit stamps change; DATE_ADDED, USER_ADDED and BARCODE keep
                // their stored values.
                spectacleLens.DATE_EDITED = GetLanlazoAddEditDate();
                spectacleLens.USER_EDITED = Username;
            }

            // Every scalar field is overwritten from the model; for PUT and PATCH the model
            // already holds the merged values, so untouched fields are written back unchanged.
            spectacleLens.ACCOUNT_DESCRIPTION1 = model.ACCOUNT_DESCRIPTION;
            spectacleLens.BASE_CURVE = model.BASE_CURVE;
            spectacleLens.DESCRIPTION = model.DESCRIPTION;
            spectacleLens.HIGHEST_SPH = model.HIGHEST_SPH;
            spectacleLens.CATEGORY_IDENTIFIER = model.CATEGORY_IDENTIFIER;
            spectacleLens.CR_SURFACING_COAT1CODE = model.CR_SURFACING_COAT1CODE;
            spectacleLens.CR_SURFACING_COAT2CODE = model.CR_SURFACING_COAT2CODE;
            spectacleLens.CR_SURFACING_PRODUCTCODE = model.CR_SURFACING_PRODUCTCODE;
            spectacleLens.CR_SURFACING_TINTCODE = model.CR_SURFACING_TINTCODE;
            spectacleLens.LENSTYPE = model.LENSTYPE;

            spectacleLens.DIAMETER = model.DIAMETER;
            spectacleLens.HOYACOAT = model.HOYACOAT;
            spectacleLens.HOYACODE = model.HOYACODE;
            spectacleLens.HOYATINT = model.HOYATINT;
            spectacleLens.LOWEST_SPH = model.LOWEST_SPH;
            spectacleLens.INSTITUTION_IDENTIFIER = model.INSTITUTION_IDENTIFIER;
            spectacleLens.IS_GST = model.IS_GST;
            spectacleLens.MATERIAL = model.MATERIAL;
            spectacleLens.MAX_CYL = model.MAX_CYL;
            spectacleLens.MULTI_HEALTH_FUND = model.MULTI_HEALTH_FUND;
            spectacleLens.NODAYSATLAB = model.NODAYSATLAB;
            spectacleLens.NOTES = model.NOTES;
            spectacleLens.NPO_MEMBER_DISCOUNT = model.NPO_MEMBER_DISCOUNT;
            spectacleLens.OPTILINKCODE = model.OPTILINKCODE;
            spectacleLens.OPTILINKGROUP = model.OPTILINKGROUP;
            spectacleLens.POLARISED = model.POLARISED;
            spectacleLens.REFACTIVE_INDEX = model.REFACTIVE_INDEX;
            spectacleLens.RXOFFICECODE = model.RXOFFICECODE;
            spectacleLens.SEG_SIZE = model.SEG_SIZE;
            spectacleLens.SHAMIRCODE = model.SHAMIRCODE;
            spectacleLens.SINGLE_HEALTH_FUND = model.SINGLE_HEALTH_FUND;
            spectacleLens.STOCKGRIND = model.STOCKGRIND;
            spectacleLens.SUPPLIER_IDENTIFIER = model.SUPPLIER_IDENTIFIER;
            spectacleLens.SUPPLIER_STOCK_CODE = model.SUPPLIER_STOCK_CODE;
            spectacleLens.SWISSCOAT_COAT1CODE = model.SWISSCOAT_COAT1CODE;
            spectacleLens.SWISSCOAT_COAT2CODE = model.SWISSCOAT_COAT2CODE;
            spectacleLens.SWISSCOAT_LENSCODE = model.SWISSCOAT_LENSCODE;
            spectacleLens.SWISSCOAT_TINTCODE = model.SWISSCOAT_TINTCODE;
            spectacleLens.TRANSITIONS = model.TRANSITIONS;
            spectacleLens.VISUSTORE_COMMERCIAL_CODE = model.VISUSTORE_COMMERCIAL_CODE;
            spectacleLens.WEB_ADDRESS = model.WEB_ADDRESS;
            spectacleLens.WINFITCODE = model.WINFITCODE;
            spectacleLens.WINLINX_ADD_CODE = model.WINLINX_ADD_CODE;
            spectacleLens.WINLINX_CODE = model.WINLINX_CODE;

            // Ensure branch values are populated
            foreach (var branch in db.BRANCHes.ToList())
            {
                // Runs on every create and update, so a branch added since the lens was last saved
                // gains a row here. Example: with branches A and B and only a row for A, a row for
                // B is added.
                if (!spectacleLens.SPECLENSES_BRANCH.Any(cb => cb.BRANCH_IDENTIFIER == branch.IDENTIFIER))
                    spectacleLens.SPECLENSES_BRANCH.Add(new SPECLENSES_BRANCH() { BRANCH_IDENTIFIER = branch.IDENTIFIER });
            }

            // Update the branch records if provided
            if (model.BRANCH_INFO != null)
            {
                List<SPECLENSES_BRANCH> toUpdate;

                // POST, or a BRANCH_INFO with no branch identifier, applies the values to every
                // branch row; otherwise only the named branch's row changes.
                if (method.Equals(HttpMethodType.POST) ||
                    string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER))
                {
                    toUpdate = spectacleLens.SPECLENSES_BRANCH.ToList();
                }
                else
                {
                    // ModelIsValid checks that the branch exists in BRANCHes, and every branch has
                    // a SPECLENSES_BRANCH row by now, so First finds it.
                    toUpdate = new List<SPECLENSES_BRANCH> { spectacleLens.SPECLENSES_BRANCH.First(cb => cb.BRANCH_IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)) };
                }

                foreach (var slb in toUpdate)
                {
                    // The quantity before this request, with null read as 0, is kept for the PATCH
                    // fallback and the audit row below.
                    var orgQoh = slb.QOH.GetValueOrDefault();

                    // Reorder settings and COUNTED are set only on create; on update they keep
                    // their stored values.
                    if (method.Equals(HttpMethodType.POST))
                    {
                        slb.DATE_ADDED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        slb.USER_ADDED = Username;
                        slb.REORDER_LEVEL = model.BRANCH_INFO.REORDER_LEVEL;
                        slb.REORDER_QUANTITY = model.BRANCH_INFO.REORDER_QUANTITY;
                        slb.COUNTED = false;
                    }
                    else
                    {
                        slb.DATE_EDITED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        slb.USER_EDITED = Username;
                    }

                    // PATCH changes only the branch values the body supplies. PUT and POST replace
                    // all of them, reading a missing price as 0 and a missing flag as false.
                    if (method.Equals(HttpMethodType.PATCH))
                    {
                        if (model.BRANCH_INFO.COSTINC != null)
                            slb.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.Value);

                        if (model.BRANCH_INFO.COSTEX != null)
                            slb.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.Value);

                        if (model.BRANCH_INFO.SELLINC != null)
                            slb.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.Value);

                        if (model.BRANCH_INFO.MEMBER_SELLINC != null)
                            slb.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.Value);

                        if (model.BRANCH_INFO.LISTPRICEEX != null)
                            slb.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.Value);

                        if (model.BRANCH_INFO.RRPINC != null)
                            slb.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.Value);

                        if (model.BRANCH_INFO.INVENTORY != null)
                            slb.INVENTORY = model.BRANCH_INFO.INVENTORY;

                        if (model.BRANCH_INFO.INACTIVE != null)
                            slb.INACTIVE = model.BRANCH_INFO.INACTIVE;

                        if (model.BRANCH_INFO.FAVOURITE != null)
                            slb.FAVOURITE = model.BRANCH_INFO.FAVOURITE;

                        if (model.BRANCH_INFO.DEFAULT_SELLQTY != null)
                            slb.DEFAULTSELLQTY = model.BRANCH_INFO.DEFAULT_SELLQTY;

                        // QOH is kept only for inventory items: it takes the requested value, or
                        // the old one when none is sent, and is 0 otherwise. Example: INVENTORY
                        // true, orgQoh 5 and no QOH sent leaves 5; INVENTORY false gives 0.
                        slb.QOH = slb.INVENTORY.GetValueOrDefault() ? model.BRANCH_INFO.QOH.GetValueOrDefault(orgQoh) : 0;
                    }
                    else
                    {
                        slb.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.GetValueOrDefault());
                        slb.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.GetValueOrDefault());
                        slb.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.GetValueOrDefault());
                        slb.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.GetValueOrDefault());
                        slb.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.GetValueOrDefault());
                        slb.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.GetValueOrDefault());
                        slb.INVENTORY = model.BRANCH_INFO.INVENTORY.GetValueOrDefault();
                        slb.INACTIVE = model.BRANCH_INFO.INACTIVE.GetValueOrDefault();
                        slb.FAVOURITE = model.BRANCH_INFO.FAVOURITE.GetValueOrDefault();
                        slb.DEFAULTSELLQTY = model.BRANCH_INFO.DEFAULT_SELLQTY.GetValueOrDefault();
                        // Unlike PATCH, a missing QOH becomes 0 here. Example: INVENTORY true,
                        // orgQoh 5 and no QOH in a PUT sets QOH to 0.
                        slb.QOH = slb.INVENTORY.GetValueOrDefault() ? model.BRANCH_INFO.QOH.GetValueOrDefault() : 0;
                    }

                    // A manual audit row is added when the quantity moved and the item counts as
                    // inventory by the request's flag or, when that is absent, the row's flag. QTY
                    // and POST_QOH use the requested QOH, with null read as 0. Example: orgQoh 5
                    // and QOH 8 give QTY 3, PRE_QOH 5 and POST_QOH 8. Turning INVENTORY off zeroes
                    // QOH above but adds no audit row, because this test then fails.
                    if (slb.QOH.GetValueOrDefault() != orgQoh && (model.BRANCH_INFO.INVENTORY ?? slb.INVENTORY).GetValueOrDefault())
                    {
                        // The audit row takes barcode, supplier and description from the lens as
                        // they stand after the scalar copy above.
                        db.QOH_AUDIT.Add(new QOH_AUDIT
                        {
                            DATE_ADDED = GetLanlazoAddEditDate(),
                            USER_ADDED = Username,
                            BRANCH_IDENTIFIER = slb.BRANCH_IDENTIFIER,
                            TYPE = (long)QOHAuditStockTransactionTypes.Manual,
                            QTY = model.BRANCH_INFO.QOH.GetValueOrDefault() - orgQoh,
                            PRE_QOH = orgQoh,
                            POST_QOH = model.BRANCH_INFO.QOH.GetValueOrDefault(),
                            BARCODE = spectacleLens.BARCODE,
                            SUPPLIER_STOCK_CODE = spectacleLens.SUPPLIER_STOCK_CODE,
                            INVENTORY_DESCRIPTION = spectacleLens.DESCRIPTION,
                            INVENTORY_TYPE = (int)StockType.SpectacleLens,
                            DISPLAY = false,
                            CONSIGNMENT = false,
                            SUPPLIER_IDENTIFIER = spectacleLens.SUPPLIER_IDENTIFIER
                        });
                    }
                }
            }

            // Update the add-ons
            if (model.ADDONS != null)
            {
                // Shared across iterations; each pass reassigns them before use.
                SPECLENSADDON addOnEntity = null;
                SPECLENS_ADDON_LOOKUP addOnLookup = null;

                foreach (var addOn in model.ADDONS)
                {
                    // The lookup is fetched for every entry, whatever its operation, but only "C"
                    // entries use it.
                    addOnLookup = await db.SPECLENS_ADDON_LOOKUP.FindAsync(addOn.SPECLENS_ADDON_DESCRIPTION_ID).ConfigureAwait(false);

                    // A create is skipped when the lens already has an add-on with the same MULTI
                    // and SINGLE health fund values, so repeating a create adds nothing.
                    if (addOn.OPERATION.Equals("C"))
                    {
                        if (!spectacleLens.SPECLENSADDONS.Any(s => s.MULTI_HEALTH_FUND.Equals(addOnLookup.MULTI) && s.SINGLE_HEALTH_FUND.Equals(addOnLookup.SINGLE)))
                        {
                            // AMOUNT becomes 0 when absent, and the new row is saved through the
                            // lens's add-on collection.
                            addOnEntity = new SPECLENSADDON()
                            {
                                DATE_ADDED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds),
                                USER_ADDED = Username,
                                MULTI_HEALTH_FUND = addOnLookup.MULTI,
                                SINGLE_HEALTH_FUND = addOnLookup.SINGLE,
                                AMOUNT = addOn.AMOUNT.GetValueOrDefault()
                            };

                            spectacleLens.SPECLENSADDONS.Add(addOnEntity);
                        }
                    }
                    else
                    {
                        // Update and delete entries are ignored on POST, and an ID not found on
                        // this lens is ignored too; validation has already required the ID to
                        // belong to this lens.
                        if (!method.Equals(HttpMethodType.POST))
                        {
                            addOnEntity = spectacleLens.SPECLENSADDONS.Where(c => c.ID.Equals(addOn.ID)).FirstOrDefault();

                            if (addOnEntity != null)
                            {
                                // Only "U" and "D" act here; any other operation code leaves the
                                // add-on unchanged.
                                if (addOn.OPERATION.Equals("U"))
                                {
                                    addOnEntity.DATE_EDITED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                                    addOnEntity.USER_EDITED = Username;
                                    addOnEntity.AMOUNT = FormatItemValue(addOn.AMOUNT.GetValueOrDefault());
                                }
                                else if (addOn.OPERATION.Equals("D"))
                                {
                                    // In Entity Framework 6, removing the row only from the
                                    // collection would just cut its link to the lens; removing it
                                    // from the DbSet as well marks it Deleted.
                                    spectacleLens.SPECLENSADDONS.Remove(addOnEntity);
                                    db.SPECLENSADDONS.Remove(addOnEntity);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used after a concurrency failure to tell a lens that has been deleted from one that was
        /// edited elsewhere.
        /// </summary>
        private bool SpecLensExists(long key)
        {
            return db.SPECLENSES.Any(e => e.ID == key);
        }

        /// <summary>
        /// Saves all tracked changes and one stock transaction inside a single database
        /// transaction. Descriptions are built before the first save, while the change tracker
        /// still holds original values and entity states. Failures are stored in error and rolled
        /// back. The result comes from GetActionResult in every case except a concurrency failure
        /// that finds the lens gone.
        /// </summary>
        private async Task<IHttpActionResult> SaveChangesAsync(long key, SPECLENS record, HttpMethodType method)
        {
            var transactionDescriptions = new List<TransactionDescription>();

            using (var dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // A new item gets the single description "Item created"; an update gets one
                    // description per changed property, with its label and values turned into
                    // display form.
                    if (key.Equals(default(long)))
                        transactionDescriptions.Add(new TransactionDescription { Description = "Item created" });
                    else
                    {
                        foreach (var change in GetPropertyChanges())
                        {
                            var appChange = GetPropertyApplicationNames(change);

                            transactionDescriptions.Add(new TransactionDescription
                            {
                                Description = TransactionAction.Updated(new Tuple<string, string, string>(appChange.ItemName, appChange.OriginalValue, appChange.CurrentValue)),
                                BranchIdentifier = appChange.BranchIdentifier,
                                QOH = appChange.QOH
                            });
                        }
                    }

                    // New add-ons are found among Added entries by exact type, since TransferAsync
                    // creates them with new.
                    var modifiedEntities = db.ChangeTracker.Entries().Where(p => p.State.Equals(System.Data.Entity.EntityState.Added)).ToList();

                    foreach (var entry in modifiedEntities)
                        if (entry.Entity.GetType().Equals(typeof(SPECLENSADDON)))
                            transactionDescriptions.Add(new TransactionDescription { Description = "Add-On '" + ((SPECLENSADDON)entry.Entity).SINGLE_HEALTH_FUND + "','" + ((SPECLENSADDON)entry.Entity).MULTI_HEALTH_FUND + "' created" });

                    // Deleted add-ons were loaded from the database with lazy loading on, so they
                    // may be Entity Framework proxy subclasses; the check therefore compares the
                    // base type.
                    modifiedEntities = db.ChangeTracker.Entries().Where(p => p.State.Equals(System.Data.Entity.EntityState.Deleted)).ToList();

                    foreach (var entry in modifiedEntities)
                        if (entry.Entity.GetType().BaseType.Equals(typeof(SPECLENSADDON)))
                            transactionDescriptions.Add(new TransactionDescription { Description = "Add-On '" + ((SPECLENSADDON)entry.Entity).SINGLE_HEALTH_FUND + "','" + ((SPECLENSADDON)entry.Entity).MULTI_HEALTH_FUND + "' deleted" });

                    // The first save writes the lens and its children, which gives a new lens its
                    // generated ID for the stock transaction below.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // Records one stock transaction for the request, marked Added or Modified by
                    // the key; Distinct drops repeated descriptions as TransactionDescription
                    // equality defines them.
                    AddStockTransactions(new List<StockItemTransaction> {
                        new StockItemTransaction()
                        {
                            UserAdded = Username,
                            TransactionType = key.Equals(default(long)) ? TransactionType.Added : TransactionType.Modified,
                            StockType = StockType.SpectacleLens,
                            StockId = record.ID,
                            Barcode = record.BARCODE,
                            Changes = transactionDescriptions.Distinct().ToList()
                        }
                    });

                    // The second save writes the stock transaction, and the commit follows only
                    // after both saves succeed.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    dbTransaction.Commit();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // If the lens no longer exists the request ends as NotFound, and the
                    // transaction is disposed without a commit.
                    if (!SpecLensExists(key))
                        return NotFound();

                    // Otherwise the failure is kept in error, the transaction is rolled back and
                    // execution falls through to GetActionResult, so the caller learns of the
                    // failure only through error.
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
                catch (DbEntityValidationException ex)
                {
                    // Entity validation failures use their own formatter; every other exception is
                    // recorded the same way as a save failure.
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                    dbTransaction.Rollback();
                }
                catch (Exception ex)
                {
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
            }

            // After a failed POST, record.ID can still be 0 because the insert never completed.
            return GetActionResult(record.ID, method);
        }

        /// <summary>
        /// Turns a raw column change into a display label and display values for the stock
        /// transaction history, carrying the branch and QOH through unchanged.
        /// </summary>
        private static PropertyChange GetPropertyApplicationNames(PropertyChange propertyChange)
        {
            string propertyName;
            // The cases below rework these local copies; the incoming PropertyChange is left as it
            // is.
            var orgValue = propertyChange.OriginalValue;
            var curValue = propertyChange.CurrentValue;

            switch (propertyChange.ItemName)
            {
                case "ACCOUNT_DESCRIPTION1":
                    propertyName = "Invoice Description";
                    break;
                case "BASE_CURVE":
                    propertyName = "Base Curve";
                    break;
                case "CATEGORY_IDENTIFIER":
                    propertyName = "Category";
                    break;
                case "DESCRIPTION":
                    propertyName = "Description";
                    break;
                case "DIAMETER":
                    propertyName = "Diameter";
                    break;
                case "EYETALK_BOOKCODE":
                    propertyName = "Eyetalk Bookcode";
                    break;
                case "EYETALK_PERMID":
                    propertyName = "Eyetalk Perm ID";
                    break;
                case "IS_GST":
                    propertyName = "Taxable";
                    break;
                case "INSTITUTION_IDENTIFIER":
                    propertyName = "Default Institution";
                    break;
                case "HIGHEST_SPH":
                    propertyName = "Highest Sph";
                    break;
                case "LOWEST_SPH":
                    propertyName = "Lowest Sph";
                    break;
                case "LENSTYPE":
                    // Lens type, material and stock grind show the reference code's NAME, and a
                    // code with no match keeps its raw value.
                    using (var referenceCodeController = new StaticReferenceCodeController())
                    {
                        propertyName = "Lens Type";
                        orgValue = referenceCodeController.GetSpectacleLensTypes(orgValue).FirstOrDefault()?.NAME ?? orgValue;
                        curValue = referenceCodeController.GetSpectacleLensTypes(curValue).FirstOrDefault()?.NAME ?? curValue;
                    }
                    break;
                case "MAX_CYL":
                    propertyName = "Max Cyl";
                    break;
                case "MATERIAL":
                    using (var referenceCodeController = new StaticReferenceCodeController())
                    {
                        propertyName = "Lens Material";
                        orgValue = referenceCodeController.GetSpectacleLensMaterials(orgValue).FirstOrDefault()?.NAME ?? orgValue;
                        curValue = referenceCodeController.GetSpectacleLensMaterials(curValue).FirstOrDefault()?.NAME ?? curValue;
                    }
                    break;
                case "MULTI_HEALTH_FUND":
                    propertyName = "Multi Health Fund Number";
                    break;
                case "NODAYSATLAB":
                    propertyName = "Days At Lab";
                    break;
                case "NOTES":
                    propertyName = "Notes";
                    break;
                case "NPO_MEMBER_DISCOUNT":
                    propertyName = "Member Discount";
                    break;
                case "POLARISED":
                    propertyName = "Polarised";
                    break;
                case "REFACTIVE_INDEX":
                    propertyName = "Refractive Index";
                    break;
                case "SINGLE_HEALTH_FUND":
                    propertyName = "Single Health Fund Number";
                    break;
                case "SEG_SIZE":
                    propertyName = "Seg Size";
                    break;
                case "STOCKGRIND":
                    using (var referenceCodeController = new StaticReferenceCodeController())
                    {
                        propertyName = "Lens";
                        orgValue = referenceCodeController.GetSpectacleLensStockGrind(orgValue).FirstOrDefault()?.NAME ?? orgValue;
                        curValue = referenceCodeController.GetSpectacleLensStockGrind(curValue).FirstOrDefault()?.NAME ?? curValue;
                    }
                    break;
                case "SUPPLIER_IDENTIFIER":
                    propertyName = "Supplier";
                    break;
                case "SUPPLIER_STOCK_CODE":
                    propertyName = "Supplier Stock Code";
                    break;
                case "TRANSITIONS":
                    propertyName = "Transitions";
                    break;
                case "WEB_ADDRESS":
                    propertyName = "Web Address";
                    break;
                case "QOH":
                    propertyName = "QOH";
                    break;
                // Money fields are prefixed with "$" and formatted to two decimal places by
                // Formats.FormatDecimalString; a blank value stays blank, so a cleared price shows
                // nothing.
                case "COSTINC":
                    propertyName = "Cost (Inc-Tax)";

                    if (!string.IsNullOrWhiteSpace(orgValue))
                        orgValue = "$" + Formats.FormatDecimalString(orgValue, 2);

                    if (!string.IsNullOrWhiteSpace(curValue))
                        curValue = "$" + Formats.FormatDecimalString(curValue, 2);

                    break;
                case "COSTEX":
                    propertyName = "Cost (Ex-Tax)";

                    if (!string.IsNullOrWhiteSpace(orgValue))
                        orgValue = "$" + Formats.FormatDecimalString(orgValue, 2);

                    if (!string.IsNullOrWhiteSpace(curValue))
                        curValue = "$" + Formats.FormatDecimalString(curValue, 2);

                    break;
                case "SELLINC":
                    propertyName = "Sell (Inc-Tax)";

                    if (!string.IsNullOrWhiteSpace(orgValue))
                        orgValue = "$" + Formats.FormatDecimalString(orgValue, 2);

                    if (!string.IsNullOrWhiteSpace(curValue))
                        curValue = "$" + Formats.FormatDecimalString(curValue, 2);

                    break;
                case "MEMBER_SELLINC":
                    propertyName = "Member Sell (Inc-Tax)";

                    if (!string.IsNullOrWhiteSpace(orgValue))
                        orgValue = "$" + Formats.FormatDecimalString(orgValue, 2);

                    if (!string.IsNullOrWhiteSpace(curValue))
                        curValue = "$" + Formats.FormatDecimalString(curValue, 2);

                    break;
                case "LISTPRICEEX":
                    propertyName = "List Price (Ex-Tax)";

                    if (!string.IsNullOrWhiteSpace(orgValue))
                        orgValue = "$" + Formats.FormatDecimalString(orgValue, 2);

                    if (!string.IsNullOrWhiteSpace(curValue))
                        curValue = "$" + Formats.FormatDecimalString(curValue, 2);

                    break;
                case "RRPINC":
                    propertyName = "RRP (Inc-Tax)";

                    if (!string.IsNullOrWhiteSpace(orgValue))
                        orgValue = "$" + Formats.FormatDecimalString(orgValue, 2);

                    if (!string.IsNullOrWhiteSpace(curValue))
                        curValue = "$" + Formats.FormatDecimalString(curValue, 2);

                    break;
                case "INVENTORY":
                    propertyName = "Inventory Item";
                    break;
                case "FAVOURITE":
                    propertyName = "Favourite";
                    break;
                case "INACTIVE":
                    propertyName = "Inactive";
                    break;
                // Add-on amounts are labelled with the change's Info and formatted like the
                // prices.
                case "AMOUNT":
                    propertyName = "Add-On " + propertyChange.Info;

                    if (!string.IsNullOrWhiteSpace(orgValue))
                        orgValue = "$" + Formats.FormatDecimalString(orgValue, 2);

                    if (!string.IsNullOrWhiteSpace(curValue))
                        curValue = "$" + Formats.FormatDecimalString(curValue, 2);

                    break;
                // Columns not listed keep their raw name as the label.
                default:
                    propertyName = propertyChange.ItemName;
                    break;
            }

            // A new PropertyChange is returned, with BranchIdentifier and QOH copied from the
            // input.
            var pc = new PropertyChange
            {
                ItemName = propertyName,
                OriginalValue = orgValue,
                CurrentValue = curValue,
                BranchIdentifier = propertyChange.BranchIdentifier,
                QOH = propertyChange.QOH
            };

            return pc;
        }
    }
}
