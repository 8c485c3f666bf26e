/*
 * Creates, replaces and partially updates sunglass stock items over OData. POST, PUT and
 * PATCH/MERGE all pass to ProcessRequest, which checks access and validates the request with
 * ModelIsValid. It then copies the model into a SUNGLASS entity with Transfer, which also fills
 * per-branch SUNGLASS_BRANCH rows and queues QOH_AUDIT rows. SaveChangesAsync writes the item and
 * a stock transaction history inside one database transaction. For edits, the stored row is turned
 * back into a SunglassModel by Transform and the incoming Delta is applied on top, so validation
 * and Transfer work on the merged result. Failures are raised from error.Code and error.Message,
 * or stored in error and passed to GetActionResult.
 */
using Common.Utils;
using Common.Utils.Http;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using static SolneLia.Utils.TransactionAction;

namespace SolneLia.Controllers
{
    /// <summary>
    /// The methods below use db, error, Username and validation helpers that are not declared in
    /// this class body. For edits they read the db entities in place before writing.
    /// </summary>
    public class SunglassController : StockItemBaseODataController
    {
        /// <remarks>
        /// JSON body:
        /// {
        ///     "BARCODE": "99999999",
        ///     "USER_ADDED": null,
        ///     "DATE_ADDED": null,
        ///     "USER_EDITED": null,
        ///     "DATE_EDITED": null,
        ///     "ACCOUNT_DESCRIPTION": null,
        ///     "ALLERGY": null,
        ///     "BRAND_IDENTIFIER": null,
        ///     "BRIDGE": null,
        ///     "BROKEN": null,
        ///     "CATALOG": null,
        ///     "CATEGORY_IDENTIFIER": null,
        ///     "COLOUR_CODE": null,
        ///     "COLOUR_DESCRIPTION": null,
        ///     "CONSTRUCTION_IDENTIFIER": null,
        ///     "DEPTH": null,
        ///     "DESCRIPTION": "DESC",
        ///     "DIAG": null,
        ///     "GENDER_CODE": "B",
        ///     "HEALTH_FUND": null,
        ///     "INSTITUTION_IDENTIFIER": null,
        ///     "IS_GST": null,
        ///     "MATERIAL_IDENTIFIER": null,
        ///     "MODEL": null,
        ///     "NOTES": null,
        ///     "NPO_MEMBER_DISCOUNT": false,
        ///     "OVERFRAME": null,
        ///     "RX": false,
        ///     "RXTANDEM": null,
        ///     "SERIALNUMBER": null,
        ///     "SIZE": 52.0,
        ///     "STATUS": "N",
        ///     "STOCK_TYPE": 3,
        ///     "SUPPLIER_IDENTIFIER": "99",
        ///     "SUPPLIER_STOCK_CODE": null,
        ///     "TEMPLE": null,
        ///     "UOM": null,
        ///     "UVRATING": null,
        ///     "UVRATING_DESCRIPTION": null,
        ///     "WEB_ADDRESS": null,
        ///     "BRANCH_INFO": {
        ///     "BRANCH_IDENTIFIER": "5",
        ///     "USER_ADDED": null,
        ///     "DATE_ADDED": null,
        ///     "USER_EDITED": null,
        ///     "DATE_EDITED": null,
        ///     "CONSIGNMENT": false,
        ///     "COSTEX": null,
        ///     "COSTINC": 45.16,
        ///     "COUNTED": null,
        ///     "DISPLAY": false,
        ///     "EXPECTED_ON": null,
        ///     "FAVOURITE": false,
        ///     "FREQUENCY": null,
        ///     "INVENTORY": true,
        ///     "LISTPRICEEX": null,
        ///     "NSH_PART": false,
        ///     "ON_LOAN": null,
        ///     "ON_ORDER": null,
        ///     "QOH": 0,
        ///     "REORDER_LEVEL": null,
        ///     "REORDER_QUANTITY": null,
        ///     "RRPINC": null,
        ///     "SALES": null,
        ///     "SELLINC": 99.0,
        ///     "TOTAL_RECEIVED": null,
        ///     "TOTAL_RETURNED": null,
        ///     "MEMBER_SELLINC": null
        ///     }
        ///}
        /// </remarks>
        public async Task<IHttpActionResult> Post(SunglassModel model)
        {
            // POST carries no key or delta. Key 0 is what SaveChangesAsync uses to tell a creation
            // from an edit, so it writes an "Item created" entry and TransactionType.Added.
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        /// <remarks>
        /// JSON body:
        /// {
        ///     "ACCOUNT_DESCRIPTION": null,
        ///     "ALLERGY": null,
        ///     "BARCODE": "353",
        ///     "BRAND_IDENTIFIER": null,
        ///     "BRIDGE": null,
        ///     "BROKEN": null,
        ///     "CATALOG": null,
        ///     "CATEGORY_IDENTIFIER": null,
        ///     "COLOUR_CODE": null,
        ///     "COLOUR_DESCRIPTION": null,
        ///     "CONSTRUCTION_IDENTIFIER": null,
        ///     "DEPTH": null,
        ///     "DESCRIPTION": "DESC",
        ///     "DIAG": null,
        ///     "GENDER_CODE": "B",
        ///     "HEALTH_FUND": null,
        ///     "INSTITUTION_IDENTIFIER": null,
        ///     "IS_GST": null,
        ///     "MATERIAL_IDENTIFIER": null,
        ///     "MODEL": null,
        ///     "NOTES": null,
        ///     "NPO_MEMBER_DISCOUNT": true,
        ///     "OVERFRAME": null,
        ///     "RX": false,
        ///     "RXTANDEM": null,
        ///     "SERIALNUMBER": null,
        ///     "SIZE": 52.0,
        ///     "STATUS": "N",
        ///     "SUPPLIER_IDENTIFIER": "2",
        ///     "SUPPLIER_STOCK_CODE": null,
        ///     "TEMPLE": null,
        ///     "UOM": null,
        ///     "UVRATING": null,
        ///     "UVRATING_DESCRIPTION": null,
        ///     "WEB_ADDRESS": null
        /// }
        /// </remarks>
        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<SunglassModel> delta)
        {
            // PUT applies the delta with Delta.Put, which resets properties missing from the body
            // to their defaults. So a PUT body that leaves out a field clears that field rather
            // than keeping its stored value.
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        /// <remarks>
        /// JSON body:
        /// {
        ///     "ACCOUNT_DESCRIPTION": null,
        ///     "ALLERGY": null,
        ///     "BARCODE": "353",
        ///     "BRAND_IDENTIFIER": null,
        ///     "BRIDGE": null,
        ///     "BROKEN": null,
        ///     "CATALOG": null,
        ///     "CATEGORY_IDENTIFIER": null,
        ///     "COLOUR_CODE": null,
        ///     "COLOUR_DESCRIPTION": null,
        ///     "CONSTRUCTION_IDENTIFIER": null,
        ///     "DEPTH": null,
        ///     "DESCRIPTION": "DESC",
        ///     "DIAG": null,
        ///     "GENDER_CODE": "B",
        ///     "HEALTH_FUND": null,
        ///     "INSTITUTION_IDENTIFIER": null,
        ///     "IS_GST": null,
        ///     "MATERIAL_IDENTIFIER": null,
        ///     "MODEL": null,
        ///     "NOTES": null,
        ///     "NPO_MEMBER_DISCOUNT": true,
        ///     "OVERFRAME": null,
        ///     "RX": false,
        ///     "RXTANDEM": null,
        ///     "SERIALNUMBER": null,
        ///     "SIZE": 52.0,
        ///     "STATUS": "N",
        ///     "SUPPLIER_IDENTIFIER": "2",
        ///     "SUPPLIER_STOCK_CODE": null,
        ///     "TEMPLE": null,
        ///     "UOM": null,
        ///     "UVRATING": null,
        ///     "UVRATING_DESCRIPTION": null,
        ///     "WEB_ADDRESS": null
        /// }
        /// </remarks>
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<SunglassModel> delta)
        {
            // PATCH and MERGE both come here. Only the properties present in the body are applied
            // to the stored values, and only those property names are passed to the validation
            // helpers.
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs its checks in a fixed order and returns false at the first failing one. After a
        /// false return the caller throws a BadRequest using error.Code and error.Message.
        /// changedPropertyNames is null for POST and PUT, and the delta's changed names for PATCH.
        /// </summary>
        private bool ModelIsValid(SunglassModel model, IEnumerable<string> changedPropertyNames, HttpMethodType method)
        {
            if (method == HttpMethodType.POST)
            {
                // Trims and upper-cases the barcode before checking it, so "  ab12 " is checked
                // and stored as "AB12". A null barcode stays null through the ?. chain.
                model.BARCODE = model.BARCODE?.Trim().ToUpper();

                // The barcode is checked only on POST, and Transfer writes BARCODE only on POST,
                // so an edit never changes an item's barcode.
                if (BarcodeIsInvalid(model.BARCODE, changedPropertyNames)) return false;
            }
            else
            {
                // On POST, BRANCH_INFO is applied to every branch, so a branch identifier is only
                // checked on edits. On an edit, Transfer looks up the named branch row with First,
                // and this check confirms the branch exists in BRANCHes first.
                if (model.BRANCH_INFO != null)
                {
                    // Passes null instead of changedPropertyNames, so the branch lookup result is
                    // acted on even during a PATCH.
                    if (!string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER) && ValueIsNotFound("BRANCH_INFO.BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)), null))
                        return false;
                }
            }

            // DESCRIPTION, CATEGORY_IDENTIFIER and SUPPLIER_IDENTIFIER are the required item
            // fields. Category and supplier must also match an IDENTIFIER in their tables.
            if (ValueIsMissing("DESCRIPTION", model.DESCRIPTION, changedPropertyNames)) return false;

            if (ValueIsMissing("CATEGORY_IDENTIFIER", model.CATEGORY_IDENTIFIER, changedPropertyNames)) return false;
            // The Any() call inside the argument runs its query before ValueIsNotFound is called,
            // including during a PATCH that did not touch this field.
            if (ValueIsNotFound("CATEGORY_IDENTIFIER",  db.ITEMCATEGORies.Any(b => b.IDENTIFIER.Equals(model.CATEGORY_IDENTIFIER)), changedPropertyNames)) return false;

            if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER, changedPropertyNames)) return false;
            if (ValueIsNotFound("SUPPLIER_IDENTIFIER", db.SUPPLIERs.Any(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), changedPropertyNames)) return false;

            // Optional references are looked up only when they are not blank, so null, "" and
            // whitespace all pass without a query.
            if (!string.IsNullOrWhiteSpace(model.BRAND_IDENTIFIER) && ValueIsNotFound("BRAND_IDENTIFIER", db.FRAMEBRANDS.Any(b => b.IDENTIFIER.Equals(model.BRAND_IDENTIFIER)), changedPropertyNames)) return false;

            // The limit applies to the text form of SIZE, so a decimal point and its digits count
            // toward the 4 characters.
            if (ValueIsTooLong("SIZE", model.SIZE.ToString(), 4, changedPropertyNames)) return false;

            // Gender and status codes are checked against the reference lists from
            // StaticReferenceCodeController. A code is accepted when its lookup returns at least
            // one entry. The controller is disposed once both checks are done.
            using (StaticReferenceCodeController staticBindings = new StaticReferenceCodeController())
            {
                if (ValueIsMissing("GENDER_CODE", model.GENDER_CODE, changedPropertyNames)) return false;
                // The code is required before it is looked up, so a missing gender is reported as
                // missing rather than as not allowed.
                if (ValueIsNotAllowed("GENDER_CODE", staticBindings.GetStockItemGender(model.GENDER_CODE).Any(), changedPropertyNames)) return false;

                if (ValueIsMissing("STATUS", model.STATUS, changedPropertyNames)) return false;
                if (ValueIsNotAllowed("STATUS", staticBindings.GetStockItemStatuses(model.STATUS).Any(), changedPropertyNames)) return false;
            }

            if (!string.IsNullOrWhiteSpace(model.MATERIAL_IDENTIFIER) && ValueIsNotFound("MATERIAL_IDENTIFIER", db.FRAMEMATERIALS.Any(b => b.IDENTIFIER.Equals(model.MATERIAL_IDENTIFIER)), changedPropertyNames)) return false;

            if (!string.IsNullOrWhiteSpace(model.CONSTRUCTION_IDENTIFIER) && ValueIsNotFound("CONSTRUCTION_IDENTIFIER", db.FRAMECONSTRUCTIONs.Any(b => b.IDENTIFIER.Equals(model.CONSTRUCTION_IDENTIFIER)), changedPropertyNames)) return false;

            if (!string.IsNullOrWhiteSpace(model.INSTITUTION_IDENTIFIER) && ValueIsNotFound("INSTITUTION_IDENTIFIER", db.INSTITUTIONS.Any(b => b.IDENTIFIER.Equals(model.INSTITUTION_IDENTIFIER)), changedPropertyNames)) return false;

            // UVRATING is optional. When it has a value, it must match an entry returned by
            // GetSunglassesUvRating.
            using (StaticReferenceIdController referenceIds = new StaticReferenceIdController())
            {
                if (model.UVRATING.HasValue && ValueIsNotAllowed("UVRATING", referenceIds.GetSunglassesUvRating(model.UVRATING.Value).Any(), changedPropertyNames)) return false;
            }

            // Reaching here means every check passed for the fields it covered.
            return true;
        }

        /// <summary>
        /// Runs the same sequence for every verb: authenticate, build or load the entity, validate,
        /// Transfer, then save. key is 0 and delta is null for POST, while model is null for PUT
        /// and PATCH until Transform fills it.
        /// </summary>
        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<SunglassModel> delta, SunglassModel model, HttpMethodType method)
        {
            // Access is checked against ApiResource.Sunglasses and the verb before any request
            // data is read.
            AuthenticateUser(ApiResource.Sunglasses, method);

            // A fresh entity is used for POST. For edits it is replaced by the tracked row loaded
            // from the database.
            SUNGLASS sunglass = new SUNGLASS();

            switch (method)
            {
                case HttpMethodType.POST:
                    // Runs before ModelIsValid, which reads the model's properties directly.
                    if (RequestIsInvalid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    if (!ModelIsValid(model, null, method)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    Transfer(model, sunglass, method);

                    // The new entity is only marked for insert here. It reaches the database in
                    // SaveChangesAsync.
                    db.SUNGLASSes.Add(sunglass);

                    break;
                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // Transfer reads and adds to sunglass.SUNGLASS_BRANCH. Enabling lazy loading
                    // before the find lets that collection load from the found entity.
                    db.Configuration.LazyLoadingEnabled = true;

                    sunglass = await db.SUNGLASSes.FindAsync(key).ConfigureAwait(false);

                    // A missing key returns 404 before the lock check or any validation.
                    if (sunglass == null) return NotFound();

                    // The lock check runs after the row is known to exist and before any field of
                    // it is changed.
                    await CheckRecordIsLockedAsync("SUNGLASS", key).ConfigureAwait(false);

                    // BRANCH_INFO is not set by Transform, so branch rows change only when the
                    // request body carries BRANCH_INFO.
                    model = Transform(sunglass);

                    // Put and Patch write into the model, not the entity. The entity is only
                    // changed later by Transfer, after validation passes.
                    if (method == HttpMethodType.PUT) delta.Put(model);
                    else delta.Patch(model);

                    // Passing the changed names lets the helpers check only the fields the client
                    // touched. On POST and PUT the value is null, which validates everything.
                    if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), method)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // Transfer writes into the tracked entity found above, so no Add is needed for
                    // edits.
                    Transfer(model, sunglass, method);
                    break;
            }

            // For POST, key is still 0 here, which is what SaveChangesAsync checks. record.ID
            // supplies the new item's ID.
            return await SaveChangesAsync(key, sunglass, method).ConfigureAwait(false);
        }

        /// <summary>
        /// Nullable columns stay null here, so an edit that leaves them out keeps them null.
        /// </summary>
        private static SunglassModel Transform(SUNGLASS sunglass)
        {
            // Copies the same item columns that Transfer writes, plus BARCODE. Columns such as
            // BRIDGE, CATALOG and STOCK_TYPE are neither read nor written on edits, so they keep
            // their stored values.
            return new SunglassModel
            {
                ACCOUNT_DESCRIPTION = sunglass.ACCOUNT_DESCRIPTION,
                BARCODE = sunglass.BARCODE,
                BRAND_IDENTIFIER = sunglass.BRAND_IDENTIFIER,
                CATEGORY_IDENTIFIER = sunglass.CATEGORY_IDENTIFIER,
                COLOUR_CODE = sunglass.COLOUR_CODE,
                COLOUR_DESCRIPTION = sunglass.COLOUR_DESCRIPTION,
                CONSTRUCTION_IDENTIFIER = sunglass.CONSTRUCTION_IDENTIFIER,
                DEPTH = sunglass.DEPTH,
                DESCRIPTION = sunglass.DESCRIPTION,
                DIAG = sunglass.DIAG,
                GENDER_CODE = sunglass.GENDER_CODE,
                HEALTH_FUND = sunglass.HEALTH_FUND,
                INSTITUTION_IDENTIFIER = sunglass.INSTITUTION_IDENTIFIER,
                IS_GST = sunglass.IS_GST,
                MATERIAL_IDENTIFIER = sunglass.MATERIAL_IDENTIFIER,
                MODEL = sunglass.MODEL,
                NOTES = sunglass.NOTES,
                NPO_MEMBER_DISCOUNT = sunglass.NPO_MEMBER_DISCOUNT,
                SERIALNUMBER = sunglass.SERIALNUMBER,
                SIZE = sunglass.SIZE,
                STATUS = sunglass.STATUS,
                SUPPLIER_IDENTIFIER = sunglass.SUPPLIER_IDENTIFIER,
                SUPPLIER_STOCK_CODE = sunglass.SUPPLIER_STOCK_CODE,
                TEMPLE = sunglass.TEMPLE,
                UVRATING = (int?)sunglass.UVRATING,
                WEB_ADDRESS = sunglass.WEB_ADDRESS,
                RX = sunglass.RX
            };
        }

        /// <summary>
        /// Writes the validated model into the entity and, when BRANCH_INFO is given, into the
        /// branch rows. It can also queue QOH_AUDIT rows. Nothing is saved here; the changes wait
        /// for SaveChangesAsync.
        /// </summary>
        private void Transfer(SunglassModel model, SUNGLASS sunglass, HttpMethodType method)
        {
            // POST sets the creation stamp and fixed defaults. STOCK_TYPE is always the Sunglass
            // type, whatever STOCK_TYPE the body sent. Edits only update the edit stamp.
            if (method.Equals(HttpMethodType.POST))
            {
                sunglass.DATE_ADDED = GetLanlazoAddEditDate();
                sunglass.USER_ADDED = Username;
                sunglass.USER_EDITED = null;
                sunglass.DATE_EDITED = null;
                sunglass.BARCODE = model.BARCODE;
                sunglass.BRIDGE = 0;
                sunglass.CATALOG = false;
                sunglass.STOCK_TYPE = (int)Common.ReferenceData.StockType.Sunglass;
            }
            else
            {
                sunglass.DATE_EDITED = GetLanlazoAddEditDate();
                sunglass.USER_EDITED = Username;
            }

            // Every item column is copied. For PATCH the model already holds the stored values for
            // untouched fields, so those are written back unchanged.
            sunglass.ACCOUNT_DESCRIPTION = model.ACCOUNT_DESCRIPTION;
            sunglass.BRAND_IDENTIFIER = model.BRAND_IDENTIFIER;
            sunglass.CATEGORY_IDENTIFIER = model.CATEGORY_IDENTIFIER;
            sunglass.COLOUR_CODE = model.COLOUR_CODE;
            sunglass.COLOUR_DESCRIPTION = model.COLOUR_DESCRIPTION;
            sunglass.CONSTRUCTION_IDENTIFIER = model.CONSTRUCTION_IDENTIFIER;
            sunglass.DEPTH = model.DEPTH;
            sunglass.DESCRIPTION = model.DESCRIPTION;
            sunglass.DIAG = model.DIAG;
            sunglass.GENDER_CODE = model.GENDER_CODE;
            sunglass.HEALTH_FUND = model.HEALTH_FUND;
            sunglass.INSTITUTION_IDENTIFIER = model.INSTITUTION_IDENTIFIER;
            sunglass.IS_GST = model.IS_GST;
            sunglass.MATERIAL_IDENTIFIER = model.MATERIAL_IDENTIFIER;
            sunglass.MODEL = model.MODEL;
            sunglass.NOTES = model.NOTES;
            sunglass.NPO_MEMBER_DISCOUNT = model.NPO_MEMBER_DISCOUNT;
            sunglass.SERIALNUMBER = model.SERIALNUMBER;
            sunglass.SIZE = model.SIZE;
            sunglass.STATUS = model.STATUS;
            sunglass.SUPPLIER_IDENTIFIER = model.SUPPLIER_IDENTIFIER;
            sunglass.SUPPLIER_STOCK_CODE = model.SUPPLIER_STOCK_CODE;
            sunglass.TEMPLE = model.TEMPLE;
            sunglass.UVRATING = model.UVRATING;
            sunglass.WEB_ADDRESS = model.WEB_ADDRESS;
            sunglass.RX = model.RX;

            // Each branch with no row for this item gets one. This covers new items, edited items
            // that never had any and branches added after the item, so BRANCH_INFO always has rows
            // to write to.
            foreach (BRANCH record in db.BRANCHes.ToList())
            {
                if (!sunglass.SUNGLASS_BRANCH.Any(cb => cb.BRANCH_IDENTIFIER == record.IDENTIFIER))
                {
                    // New branch rows carry only BRANCH_IDENTIFIER. Their QOH is null, which the
                    // loop below reads as 0.
                    sunglass.SUNGLASS_BRANCH.Add(new SUNGLASS_BRANCH { BRANCH_IDENTIFIER = record.IDENTIFIER });
                }
            }

            // Without BRANCH_INFO, branch rows keep their values apart from any rows just added.
            if (model.BRANCH_INFO != null)
            {
                // Collects the rows this request updates: every row on POST or when no branch is
                // named, otherwise just the one named branch.
                List<SUNGLASS_BRANCH> branchInformation = new List<SUNGLASS_BRANCH>();

                // On POST, or when no branch is named, BRANCH_INFO is applied to every branch.
                // Otherwise only the named branch changes; the rows added above give it a row.
                if (method.Equals(HttpMethodType.POST) || string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER)) branchInformation = sunglass.SUNGLASS_BRANCH.ToList();
                else branchInformation.Add(sunglass.SUNGLASS_BRANCH.First(cb => cb.BRANCH_IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)));

                // Each selected row gets the same BRANCH_INFO values.
                foreach (SUNGLASS_BRANCH record in branchInformation)
                {
                    // Keeps the quantity from before this request, with null counted as 0. It is
                    // the PATCH fallback for QOH and the PRE_QOH of any audit row.
                    long qoh = record.QOH.GetValueOrDefault();

                    // Reorder level, reorder quantity, ON_LOAN and COUNTED are set only on
                    // creation. Edits leave them as stored.
                    if (method.Equals(HttpMethodType.POST))
                    {
                        // Branch rows are stamped with the local time at millisecond precision,
                        // while the item itself uses GetLanlazoAddEditDate.
                        record.DATE_ADDED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        record.USER_ADDED = Username;
                        // A missing reorder value becomes the type's default, so null is stored as
                        // 0.
                        record.REORDER_LEVEL = model.BRANCH_INFO.REORDER_LEVEL.GetValueOrDefault();
                        record.REORDER_QUANTITY = model.BRANCH_INFO.REORDER_QUANTITY.GetValueOrDefault();
                        record.ON_LOAN = model.BRANCH_INFO.ON_LOAN;
                        record.COUNTED = false;
                    }
                    else
                    {
                        record.DATE_EDITED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        record.USER_EDITED = Username;
                    }

                    // PATCH overwrites a branch field only when the body gives a non-null value.
                    // For example, with COSTINC 45.16 and SELLINC null, only COSTINC changes and
                    // SELLINC keeps its stored price.
                    if (method.Equals(HttpMethodType.PATCH))
                    {
                        if (model.BRANCH_INFO.COSTINC != null) record.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.Value);
                        if (model.BRANCH_INFO.COSTEX != null) record.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.Value);
                        if (model.BRANCH_INFO.SELLINC != null) record.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.Value);
                        if (model.BRANCH_INFO.MEMBER_SELLINC != null) record.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.Value);
                        if (model.BRANCH_INFO.LISTPRICEEX != null) record.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.Value);
                        if (model.BRANCH_INFO.RRPINC != null) record.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.Value);
                        if (model.BRANCH_INFO.CONSIGNMENT != null) record.CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT.Value;
                        if (model.BRANCH_INFO.DISPLAY != null) record.DISPLAY = model.BRANCH_INFO.DISPLAY.Value;
                        if (model.BRANCH_INFO.INVENTORY != null) record.INVENTORY = model.BRANCH_INFO.INVENTORY.Value;
                        if (model.BRANCH_INFO.FAVOURITE != null) record.FAVOURITE = model.BRANCH_INFO.FAVOURITE.Value;
                        // QOH is forced to 0 whenever the row's INVENTORY ends up false. Otherwise
                        // it takes the body's QOH, or keeps the old value when none was sent. With
                        // a stored QOH of 7 and INVENTORY true, a body without QOH leaves 7, while
                        // INVENTORY false gives 0.
                        record.QOH = !record.INVENTORY.GetValueOrDefault() ? 0 : model.BRANCH_INFO.QOH.GetValueOrDefault(qoh);
                    }
                    else
                    {
                        // POST and PUT replace every branch field. A value missing from
                        // BRANCH_INFO becomes 0 or false rather than keeping the stored one.
                        record.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.GetValueOrDefault());
                        record.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.GetValueOrDefault());
                        record.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.GetValueOrDefault());
                        record.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.GetValueOrDefault());
                        record.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.GetValueOrDefault());
                        record.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.GetValueOrDefault());
                        record.CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT.GetValueOrDefault();
                        record.DISPLAY = model.BRANCH_INFO.DISPLAY.GetValueOrDefault();
                        record.INVENTORY = model.BRANCH_INFO.INVENTORY.GetValueOrDefault();
                        record.FAVOURITE = model.BRANCH_INFO.FAVOURITE.GetValueOrDefault();
                        // If INVENTORY is missing, it becomes false on the line above, so QOH is
                        // stored as 0 even when a QOH value was sent.
                        record.QOH = !record.INVENTORY.GetValueOrDefault() ? 0 : model.BRANCH_INFO.QOH.GetValueOrDefault();
                    }

                    // An audit row is queued only when QOH actually changed and the inventory flag
                    // is true. The flag is the body's INVENTORY if given, else the row's. For
                    // example, old QOH 3 and body QOH 5 give QTY 2, PRE_QOH 3 and POST_QOH 5. The
                    // audit takes its quantities from the body's QOH and its item details from the
                    // entity after Transfer.
                    if (record.QOH != qoh && (model.BRANCH_INFO.INVENTORY ?? record.INVENTORY).GetValueOrDefault())
                    {
                        db.QOH_AUDIT.Add(new QOH_AUDIT
                        {
                            DATE_ADDED = GetLanlazoAddEditDate(),
                            USER_ADDED = Username,
                            BRANCH_IDENTIFIER = record.BRANCH_IDENTIFIER,
                            TYPE = (long)Common.ReferenceData.QOHAuditStockTransactionTypes.Manual,
                            QTY = model.BRANCH_INFO.QOH.GetValueOrDefault() - qoh,
                            PRE_QOH = qoh,
                            POST_QOH = model.BRANCH_INFO.QOH.GetValueOrDefault(),
                            BARCODE = sunglass.BARCODE,
                            SUPPLIER_STOCK_CODE = sunglass.SUPPLIER_STOCK_CODE,
                            INVENTORY_DESCRIPTION = sunglass.DESCRIPTION,
                            INVENTORY_TYPE = (long)Common.ReferenceData.StockType.Sunglass,
                            DISPLAY = model.BRANCH_INFO.DISPLAY.GetValueOrDefault(),
                            CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT.GetValueOrDefault(),
                            SUPPLIER_IDENTIFIER = sunglass.SUPPLIER_IDENTIFIER
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Queried after a concurrency failure to tell a row that no longer exists from one that
        /// changed underneath this request.
        /// </summary>
        private bool SunglassExists(long key)
        {
            return db.SUNGLASSes.Any(e => e.ID == key);
        }

        /// <summary>
        /// Saves the item and its history in one transaction. On success it commits. On a failure
        /// it stores the failure in error, rolls back, and still returns through GetActionResult.
        /// </summary>
        private async Task<IHttpActionResult> SaveChangesAsync(long key, SUNGLASS record, HttpMethodType method)
        {
            // Holds the history lines for the stock transaction. A creation has one line; an edit
            // has one line per property change.
            List<TransactionDescription> transactionDescriptions = new List<TransactionDescription>();

            using (DbContextTransaction dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // Key 0 only comes from POST, so this branch marks a creation.
                    if (key.Equals(0))
                    {
                        transactionDescriptions.Add(new TransactionDescription { Description = "Item created" });
                    }
                    else
                    {
                        // Property changes are read before the first save. Each change is renamed
                        // for display by GetPropertyApplicationNames and keeps its branch and QOH.
                        foreach (PropertyChange change in GetPropertyChanges())
                        {
                            PropertyChange appChange = GetPropertyApplicationNames(change);

                            transactionDescriptions.Add(new TransactionDescription { Description = TransactionAction.Updated(new Tuple<string, string, string>(appChange.ItemName, appChange.OriginalValue, appChange.CurrentValue)), BranchIdentifier = appChange.BranchIdentifier, QOH = appChange.QOH });
                        }
                    }

                    // The first save writes the item, its branch rows and any QOH audit rows. The
                    // stock transaction reads record.ID after this, so a new item's ID from the
                    // insert is available to it.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // One transaction entry per request, marked Added or Modified by the same
                    // key-0 rule used above.
                    AddStockTransactions(new List<StockItemTransaction> { new StockItemTransaction
                    {
                        UserAdded = Username,
                        TransactionType = key.Equals(0) ? TransactionType.Added : TransactionType.Modified,
                        StockType = Common.ReferenceData.StockType.Sunglass,
                        StockId =  record.ID,
                        Barcode =  record.BARCODE,
                        Changes =  transactionDescriptions.Distinct().ToList()
                    }});

                    // The second save writes the stock transaction inside the same database
                    // transaction, so a failure here also undoes the item changes.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // Nothing is kept unless both saves succeed and this commit runs.
                    dbTransaction.Commit();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // Returning here leaves the using block without a commit. Disposing an
                    // uncommitted DbContextTransaction rolls it back.
                    if (!SunglassExists(key)) return NotFound();
                    else error = ErrorGeneratorLocal.AppendDbSaveException(ex);

                    // After the rollback, control falls through to GetActionResult with error set.
                    dbTransaction.Rollback();
                }
                catch (DbEntityValidationException ex)
                {
                    // Entity validation failures are described by the validation-specific error
                    // builder.
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);

                    dbTransaction.Rollback();
                }
                catch (Exception ex)
                {
                    // Any other failure during the saves or the history building ends here and is
                    // rolled back the same way.
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);

                    dbTransaction.Rollback();
                }
            }

            // Reached after success and after every caught failure except the not-found case.
            // GetActionResult gets the entity's ID and the verb.
            return GetActionResult(record.ID, method);
        }

        /// <summary>
        /// Turns column names into the labels shown in the item history. Gender and status codes
        /// are replaced by their reference names, and price values are shown with "$" and two
        /// decimals. Any name not listed keeps its column name.
        /// </summary>
        private static PropertyChange GetPropertyApplicationNames(PropertyChange propertyChange)
        {
            // Values default to the raw ones, so only the cases that reformat them change these.
            string itemName, originalValue = propertyChange.OriginalValue, currentValue = propertyChange.CurrentValue;

            // Branch-level names such as COSTINC and QOH are listed alongside item columns,
            // because the same change list carries both.
            switch (propertyChange.ItemName)
            {
                case "ACCOUNT_DESCRIPTION":
                    itemName = "Invoice Description";
                    break;
                case "BRAND_IDENTIFIER":
                    itemName = "Brand";
                    break;
                case "CATEGORY_IDENTIFIER":
                    itemName = "Category";
                    break;
                case "COLOUR_CODE":
                    itemName = "Colour";
                    break;
                case "COLOUR_DESCRIPTION":
                    itemName = "Colour Description";
                    break;
                case "CONSTRUCTION_IDENTIFIER":
                    itemName = "Construction";
                    break;
                case "DEPTH":
                    itemName = "Depth";
                    break;
                case "DESCRIPTION":
                    itemName = "Description";
                    break;
                case "DIAG":
                    itemName = "Diag";
                    break;
                case "GENDER_CODE":
                    // A short-lived reference controller is created only for this case and
                    // disposed straight after the lookups.
                    using (StaticReferenceCodeController staticBindings = new StaticReferenceCodeController())
                    {
                        itemName = "Gender";
                        // When no reference entry matches, the raw code is kept. So "B" with no
                        // matching gender stays "B", and a null value stays null.
                        originalValue = staticBindings.GetStockItemGender(originalValue).FirstOrDefault()?.NAME ?? originalValue;
                        currentValue = staticBindings.GetStockItemGender(currentValue).FirstOrDefault()?.NAME ?? currentValue;
                    }
                    break;
                case "HEALTH_FUND":
                    itemName = "Health Fund Number";
                    break;
                case "INSTITUTION_IDENTIFIER":
                    itemName = "Default Institution";
                    break;
                case "IS_GST":
                    itemName = "Taxable";
                    break;
                case "MATERIAL_IDENTIFIER":
                    itemName = "Material";
                    break;
                case "MODEL":
                    itemName = "Model";
                    break;
                case "NOTES":
                    itemName = "Notes";
                    break;
                case "NPO_MEMBER_DISCOUNT":
                    itemName = "Member Discount";
                    break;
                case "RX":
                    itemName = "Rx";
                    break;
                case "SERIALNUMBER":
                    itemName = "Serial Number";
                    break;
                case "SIZE":
                    itemName = "Size";
                    break;
                case "STATUS":
                    // Status values get the same code-to-name lookup and raw-code fallback as
                    // gender.
                    using (StaticReferenceCodeController staticBindings = new StaticReferenceCodeController())
                    {
                        itemName = "Status";
                        originalValue = staticBindings.GetStockItemStatuses(originalValue).FirstOrDefault()?.NAME ?? originalValue;
                        currentValue = staticBindings.GetStockItemStatuses(currentValue).FirstOrDefault()?.NAME ?? currentValue;
                    }
                    break;
                case "SUPPLIER_IDENTIFIER":
                    itemName = "Supplier";
                    break;
                case "SUPPLIER_STOCK_CODE":
                    itemName = "Supplier Stock Code";
                    break;
                case "TEMPLE":
                    itemName = "Temple";
                    break;
                case "WEB_ADDRESS":
                    itemName = "Web Address";
                    break;
                case "UVRATING":
                    itemName = "UV Rating";
                    break;
                case "QOH":
                    itemName = "QOH";
                    break;
                // Price values are formatted only when they are not blank, so a price with no
                // earlier value is never shown as a bare "$". The other price cases below work the
                // same way.
                case "COSTINC":
                    itemName = "Cost (Inc-Tax)";
                    // FormatDecimalString is asked for 2 decimal places before the "$" is added.
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2);
                    break;
                case "COSTEX":
                    itemName = "Cost (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2);
                    break;
                case "SELLINC":
                    itemName = "Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2);
                    break;
                case "MEMBER_SELLINC":
                    itemName = "Member Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2);
                    break;
                case "LISTPRICEEX":
                    itemName = "List Price (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2);
                    break;
                case "RRPINC":
                    itemName = "RRP (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2);
                    break;
                case "CONSIGNMENT":
                    itemName = "Consignment";
                    break;
                case "DISPLAY":
                    itemName = "Display Item";
                    break;
                case "INVENTORY":
                    itemName = "Inventory Item";
                    break;
                case "FAVOURITE":
                    itemName = "Favourite";
                    break;
                // Names with no case keep the column name as their label.
                default:
                    itemName = propertyChange.ItemName;
                    break;
            }

            // Branch identifier and QOH are passed through unchanged, so renamed branch-level
            // changes still tie to their branch in the history.
            return new PropertyChange { ItemName = itemName, OriginalValue = originalValue, CurrentValue = currentValue, BranchIdentifier = propertyChange.BranchIdentifier, QOH = propertyChange.QOH };
        }
    }
}
