/*
 * Handles create, full-replace and partial-update requests for stock items of the Other type.
 * Post, Put and Patch all go through ProcessRequest. It authenticates and validates, then either
 * builds a new ITEM or loads the stored one, lays the request over a model rebuilt from that row,
 * and copies the result back through Transfer. Transfer also makes sure every branch has a
 * per-branch row, applies branch prices and stock, and queues QOH audit rows. SaveChangesAsync
 * writes the item, its change descriptions and a stock transaction inside one database
 * transaction. Failures are carried in the inherited error field: validation failures throw an
 * OData error built from it, and save failures assign it before rolling back.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Common.Utils;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    /// <summary>
    /// The db context, Username, the error field and helpers such as GetPropertyChanges and
    /// AddStockTransactions are not declared here and come from StockItemBaseODataController.
    /// </summary>
    public class OtherItemController : StockItemBaseODataController
    {
        public async Task<IHttpActionResult> Post(OtherItemModel model)
        {
            // A new item has no key yet, so 0 is passed, and SaveChangesAsync treats key 0 as a
            // creation.
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<OtherItemModel> delta)
        {
            // PUT receives a Delta rather than a whole model, so the stored item can be loaded
            // first and the delta laid over it.
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        /// <summary>
        /// MERGE requests are routed here as well and are handled exactly like PATCH.
        /// </summary>
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<OtherItemModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// model is supplied only by POST; for PUT and PATCH it is rebuilt from the stored row, and
        /// key and delta are used only on those two verbs.
        /// </summary>
        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<OtherItemModel> delta, OtherItemModel model, HttpMethodType method)
        {
            // Runs first, for this resource and verb, before any validation or database read.
            AuthenticateUser(ApiResource.OtherItems, method);

            // Starts as an empty entity for POST; the PUT/PATCH branch replaces it with the loaded
            // row.
            ITEM item = new ITEM();
            switch (method)
            {
                case HttpMethodType.POST:
                    // Both checks must pass before anything is added to the context. The thrown
                    // error's code and message are read from the inherited error field.
                    if (RequestIsInvalid(model))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    // Null is passed for the changed-property list, because a new item has no
                    // stored values to keep.
                    if (!ModelIsValid(model, null, method))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    Transfer(model, item, method);
                    // Adding the item only queues an insert; nothing is written until
                    // SaveChangesAsync runs.
                    db.ITEMS.Add(item);
                    break;
                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    if (RequestIsInvalid(delta))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // Lazy loading is turned on before the find, so item.ITEMS_BRANCH can load its
                    // branch rows when Transfer first reads it.
                    db.Configuration.LazyLoadingEnabled = true;
                    item = await db.ITEMS.FindAsync(key).ConfigureAwait(false);
                    // An unknown key ends the request with 404 before the lock check or any
                    // change.
                    if (item == null) return NotFound();

                    // The lock check comes after the existence check, so a missing row is reported
                    // as not found rather than as locked.
                    await CheckRecordIsLockedAsync("ITEMS", key).ConfigureAwait(false);

                    // The model is rebuilt from the stored row so the delta has current values to
                    // overlay. BRANCH_INFO is not set here, so it holds only what the request
                    // itself sent.
                    model = Transform(item);

                    // Delta.Put copies the sent properties and resets the unsent ones to their
                    // defaults. Delta.Patch copies only the sent ones and keeps the stored values
                    // for the rest.
                    if (method == HttpMethodType.PUT) delta.Put(model);
                    else delta.Patch(model);

                    // PUT passes null, like POST, while PATCH passes the names of the properties
                    // the client actually sent.
                    if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), method))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    Transfer(model, item, method);
                    break;
            }

            // Both paths reach the shared save; a POST arrives here with key 0.
            return await SaveChangesAsync(key, item, method).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false at the first failing check, in a fixed order. Every check receives the
        /// changed-property list except the branch lookup, which always receives null.
        /// </summary>
        private bool ModelIsValid(OtherItemModel model, IEnumerable<string> changedPropertyNames, HttpMethodType method)
        {
            switch (method)
            {
                case HttpMethodType.POST:
                    // The barcode is normalised on the model itself, so Transfer later stores the
                    // trimmed upper-case value; for example " ab12 " becomes "AB12". A null
                    // barcode stays null.
                    model.BARCODE = model.BARCODE?.Trim().ToUpper();
                    if (BarcodeIsInvalid(model.BARCODE, changedPropertyNames)) return false;
                    break;
                default:
                    // For PUT and PATCH, a branch identifier that is given must exist in BRANCHes.
                    // A missing or blank identifier skips this check and later means all branch
                    // rows are updated. Transfer depends on this check when it picks the single
                    // matching branch row.
                    if (model.BRANCH_INFO != null && !string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER) &&
                        ValueIsNotFound("BRANCH_INFO.BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)), null)) return false;
                    break;
            }

            // Description is only checked for presence. Category and supplier are checked for
            // presence and then looked up in their tables. Institution is optional and is looked
            // up only when one is given.
            if (ValueIsMissing("DESCRIPTION", model.DESCRIPTION, changedPropertyNames)) return false;
            else if (ValueIsMissing("CATEGORY_IDENTIFIER", model.CATEGORY_IDENTIFIER, changedPropertyNames)) return false;
            else if (ValueIsNotFound("CATEGORY_IDENTIFIER", db.ITEMCATEGORies.Any(b => b.IDENTIFIER.Equals(model.CATEGORY_IDENTIFIER)), changedPropertyNames)) return false;
            else if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER, changedPropertyNames)) return false;
            else if (ValueIsNotFound("SUPPLIER_IDENTIFIER", db.SUPPLIERs.Any(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), changedPropertyNames)) return false;
            else if (!string.IsNullOrWhiteSpace(model.INSTITUTION_IDENTIFIER) &&
                 ValueIsNotFound("INSTITUTION_IDENTIFIER", db.INSTITUTIONS.Any(b => b.IDENTIFIER.Equals(model.INSTITUTION_IDENTIFIER)), changedPropertyNames)) return false;

            return true;
        }

        /// <summary>
        /// Copies the stored item's fields into a fresh model for PUT/PATCH. BRANCH_INFO is left
        /// unset, and the barcode copied here is never written back, because Transfer sets the
        /// barcode only on POST.
        /// </summary>
        private static OtherItemModel Transform(ITEM item)
        {
            return new OtherItemModel
            {
                DESCRIPTION = item.DESCRIPTION,
                BARCODE = item.BARCODE,
                CATEGORY_IDENTIFIER = item.CATEGORY_IDENTIFIER,
                EYETALK_BOOKCODE = item.EYETALK_BOOKCODE,
                EYETALK_PERMID = item.EYETALK_PERMID,
                INSTITUTION_IDENTIFIER = item.INSTITUTION_IDENTIFIER,
                IS_GIFT_VOUCHER = item.IS_GIFT_VOUCHER,
                IS_GST = item.IS_GST,
                IS_VTE = item.IS_VTE,
                HEALTH_FUND = item.HEALTH_FUND,
                NOTES = item.NOTES,
                NPO_MEMBER_DISCOUNT = item.NPO_MEMBER_DISCOUNT,
                SUPPLIER_IDENTIFIER = item.SUPPLIER_IDENTIFIER,
                SUPPLIER_STOCK_CODE = item.SUPPLIER_STOCK_CODE,
                WEB_ADDRESS = item.WEB_ADDRESS
            };
        }

        /// <summary>
        /// Copies model values onto the entity and its branch rows. The shared item fields are
        /// assigned on every verb, while the audit columns, barcode, catalog flag and stock type
        /// depend on the verb.
        /// </summary>
        private void Transfer(OtherItemModel model, ITEM item, HttpMethodType method)
        {
            // Only creation stamps the added fields, clears the edit fields, stores the barcode
            // and fixes CATALOG and STOCK_TYPE. Updates stamp the edit fields and leave barcode,
            // catalog and type as stored.
            if (method.Equals(HttpMethodType.POST))
            {
                item.DATE_ADDED = GetLanlazoAddEditDate();
                item.USER_ADDED = Username;
                item.USER_EDITED = null;
                item.DATE_EDITED = null;
                item.BARCODE = model.BARCODE;
                item.CATALOG = false;
                item.STOCK_TYPE = (int)Common.ReferenceData.StockType.Other;
            }
            else
            {
                item.DATE_EDITED = GetLanlazoAddEditDate();
                item.USER_EDITED = Username;
            }

            // These fields are copied from the model on every verb, so on PUT a field missing from
            // the request is written with the default that Delta.Put gave it.
            item.DESCRIPTION = model.DESCRIPTION;
            item.CATEGORY_IDENTIFIER = model.CATEGORY_IDENTIFIER;
            item.EYETALK_BOOKCODE = model.EYETALK_BOOKCODE;
            item.EYETALK_PERMID = model.EYETALK_PERMID;
            item.INSTITUTION_IDENTIFIER = model.INSTITUTION_IDENTIFIER;
            item.IS_GIFT_VOUCHER = model.IS_GIFT_VOUCHER;
            item.IS_GST = model.IS_GST;
            item.IS_VTE = model.IS_VTE;
            item.HEALTH_FUND = model.HEALTH_FUND;
            item.NOTES = model.NOTES;
            item.NPO_MEMBER_DISCOUNT = model.NPO_MEMBER_DISCOUNT;
            item.SUPPLIER_IDENTIFIER = model.SUPPLIER_IDENTIFIER;
            item.SUPPLIER_STOCK_CODE = model.SUPPLIER_STOCK_CODE;
            item.WEB_ADDRESS = model.WEB_ADDRESS;

            // Each branch with no row for this item gets one, so every branch can carry prices
            // and stock; rows already present are left as they are, and branches added later are
            // back-filled here.
            foreach (var branch in db.BRANCHes.ToList())
            {
                // Rows are matched on BRANCH_IDENTIFIER. A new row carries only that identifier;
                // it gets its other values below when BRANCH_INFO is present and otherwise keeps
                // its defaults.
                if (!item.ITEMS_BRANCH.Any(cb => cb.BRANCH_IDENTIFIER == branch.IDENTIFIER))
                    item.ITEMS_BRANCH.Add(new ITEMS_BRANCH
                    {
                        BRANCH_IDENTIFIER = branch.IDENTIFIER
                    });
            }

            // Without BRANCH_INFO, branch rows are only created above, so no prices, QOH or audit
            // rows change.
            if (model.BRANCH_INFO != null)
            {
                // A POST, or an update with no branch identifier, applies BRANCH_INFO to every
                // branch row; otherwise only the named branch's row is used. First finds that row
                // because ModelIsValid confirmed the branch exists and the loop above gave every
                // branch a row.
                var branchStockItems = method.Equals(HttpMethodType.POST) || string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER)
                    ? item.ITEMS_BRANCH.ToList()
                    : new List<ITEMS_BRANCH> { item.ITEMS_BRANCH.First(cb => cb.BRANCH_IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)) };

                foreach (ITEMS_BRANCH branchItem in branchStockItems)
                {
                    // Captured before any assignment so the QOH change can be compared and
                    // audited; a null QOH counts as 0.
                    long previousQOH = branchItem.QOH.GetValueOrDefault();

                    if (method.Equals(HttpMethodType.POST))
                    {
                        branchItem.DATE_ADDED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        branchItem.USER_ADDED = Username;
                        // Reorder level and quantity are set only on creation; PUT and PATCH leave
                        // them unchanged.
                        branchItem.REORDER_LEVEL = model.BRANCH_INFO.REORDER_LEVEL;
                        branchItem.REORDER_QUANTITY = model.BRANCH_INFO.REORDER_QUANTITY;
                        branchItem.COUNTED = false;

                    }
                    else
                    {
                        branchItem.DATE_EDITED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        branchItem.USER_EDITED = Username;
                    }

                    // PATCH overwrites only the branch values the request supplied; the rest keep
                    // their stored values.
                    if (method.Equals(HttpMethodType.PATCH))
                    {
                        if (model.BRANCH_INFO.COSTINC.HasValue) branchItem.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.Value);
                        if (model.BRANCH_INFO.COSTEX.HasValue) branchItem.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.Value);
                        if (model.BRANCH_INFO.SELLINC.HasValue) branchItem.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.Value);
                        if (model.BRANCH_INFO.MEMBER_SELLINC.HasValue) branchItem.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.Value);
                        if (model.BRANCH_INFO.LISTPRICEEX.HasValue) branchItem.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.Value);
                        if (model.BRANCH_INFO.RRPINC.HasValue) branchItem.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.Value);
                        if (model.BRANCH_INFO.CONSIGNMENT.HasValue) branchItem.CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT;
                        if (model.BRANCH_INFO.INVENTORY.HasValue) branchItem.INVENTORY = model.BRANCH_INFO.INVENTORY;
                        if (model.BRANCH_INFO.INACTIVE.HasValue) branchItem.INACTIVE = model.BRANCH_INFO.INACTIVE;
                        if (model.BRANCH_INFO.FAVOURITE.HasValue) branchItem.FAVOURITE = model.BRANCH_INFO.FAVOURITE;

                        // With inventory on, QOH takes the sent value or stays as it was; with
                        // inventory off it is forced to 0. For example, previous QOH 5 with
                        // INVENTORY true and no QOH sent keeps 5, while INVENTORY false gives 0.
                        branchItem.QOH = (branchItem.INVENTORY.GetValueOrDefault())
                            ? model.BRANCH_INFO.QOH.GetValueOrDefault(previousQOH)
                            : 0;
                    }
                    else
                    {
                        // POST and PUT overwrite every branch value, so anything not sent becomes
                        // 0 or false.
                        branchItem.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.GetValueOrDefault());
                        branchItem.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.GetValueOrDefault());
                        branchItem.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.GetValueOrDefault());
                        branchItem.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.GetValueOrDefault());
                        branchItem.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.GetValueOrDefault());
                        branchItem.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.GetValueOrDefault());
                        branchItem.CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT.GetValueOrDefault();
                        branchItem.INVENTORY = model.BRANCH_INFO.INVENTORY.GetValueOrDefault();
                        branchItem.INACTIVE = model.BRANCH_INFO.INACTIVE.GetValueOrDefault();
                        branchItem.FAVOURITE = model.BRANCH_INFO.FAVOURITE.GetValueOrDefault();

                        // Here a missing QOH becomes 0 instead of keeping the previous count, so a
                        // PUT with inventory on and no QOH sets stock to 0.
                        branchItem.QOH = (branchItem.INVENTORY.GetValueOrDefault())
                            ? model.BRANCH_INFO.QOH.GetValueOrDefault()
                            : 0;
                    }

                    // An audit row is added only when QOH actually changed and the item is an
                    // inventory item. Turning inventory off drops QOH to 0 without writing an
                    // audit row.
                    if (branchItem.QOH.GetValueOrDefault() != previousQOH &&
                        (model.BRANCH_INFO.INVENTORY ?? branchItem.INVENTORY).GetValueOrDefault())
                    {
                        // QTY is the signed difference: a previous QOH of 3 and a sent QOH of 10
                        // give QTY 7, PRE_QOH 3 and POST_QOH 10. POST_QOH uses the sent value,
                        // which equals the new QOH whenever this row is written.
                        db.QOH_AUDIT.Add(new QOH_AUDIT
                        {
                            DATE_ADDED = GetLanlazoAddEditDate(),
                            USER_ADDED = Username,
                            BRANCH_IDENTIFIER = branchItem.BRANCH_IDENTIFIER,
                            TYPE = (long)Common.ReferenceData.QOHAuditStockTransactionTypes.Manual,
                            QTY = model.BRANCH_INFO.QOH.GetValueOrDefault() - previousQOH,
                            PRE_QOH = previousQOH,
                            POST_QOH = model.BRANCH_INFO.QOH.GetValueOrDefault(),
                            BARCODE = item.BARCODE,
                            SUPPLIER_STOCK_CODE = item.SUPPLIER_STOCK_CODE,
                            INVENTORY_DESCRIPTION = item.DESCRIPTION,
                            INVENTORY_TYPE = (int)Common.ReferenceData.StockType.Other,
                            DISPLAY = false,
                            CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT.GetValueOrDefault(),
                            SUPPLIER_IDENTIFIER = item.SUPPLIER_IDENTIFIER
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Used after a concurrency failure to tell a row that no longer exists apart from a
        /// conflicting edit.
        /// </summary>
        private bool ItemExists(long key)
        {
            return db.ITEMS.Any(e => e.ID.Equals(key));
        }

        /// <summary>
        /// Saves the item, then the stock transaction, inside one database transaction that is
        /// committed only if both saves succeed. On any caught exception, the error field is set
        /// and the transaction is rolled back.
        /// </summary>
        private async Task<IHttpActionResult> SaveChangesAsync(long key, ITEM record, HttpMethodType method)
        {
            var transactionDescriptions = new List<TransactionDescription>();
            using (DbContextTransaction dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // Key 0 marks a POST, which is recorded as a single creation entry instead of
                    // per-field changes.
                    if (key.Equals(0)) transactionDescriptions.Add(new TransactionDescription { Description = "Item created" });
                    else
                    {
                        // Descriptions are built before the first save, while the pending changes
                        // are still tracked by the context.
                        foreach (PropertyChange change in GetPropertyChanges())
                        {
                            // Each change gets its display name and formatted values; branch
                            // identifier and QOH are carried through unchanged.
                            var appChange = GetPropertyApplicationNames(change);
                            transactionDescriptions.Add(new TransactionDescription
                            {
                                Description = $"{TransactionAction.Updated(new Tuple<string, string, string>(appChange.ItemName, appChange.OriginalValue, appChange.CurrentValue))}",
                                BranchIdentifier = appChange.BranchIdentifier,
                                QOH = appChange.QOH
                            });
                        }
                    }

                    // The first save writes the item together with its branch and audit rows, so
                    // record.ID can then be read for the stock transaction.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    AddStockTransactions(new List<StockItemTransaction>() 
                    {
                        new StockItemTransaction() {
                            UserAdded = Username,
                            TransactionType = key.Equals(0) ? TransactionType.Added : TransactionType.Modified,
                            StockType = Common.ReferenceData.StockType.Other,
                            StockId = record.ID,
                            Barcode = record.BARCODE,
                            Changes = transactionDescriptions.Distinct().ToList()
                        }
                    });

                    // The second save persists whatever AddStockTransactions put into the context.
                    // Because both saves share the transaction, a failure here also undoes the
                    // first save.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    dbTransaction.Commit();
                    return GetActionResult(record.ID, method);
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // If the row no longer exists, the request ends with 404 and the transaction
                    // is disposed without a commit.
                    if (!ItemExists(key)) return NotFound();
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                {
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                }
                catch (Exception ex)
                {
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                }

                // Reached only after a caught exception. The same GetActionResult call as the
                // success path follows, with the error field now set.
                dbTransaction.Rollback();
            }

            return GetActionResult(record.ID, method);
        }

        /// <summary>
        /// Maps a stored column name to its display label and formats money values; names that are
        /// not listed pass through unchanged.
        /// </summary>
        private PropertyChange GetPropertyApplicationNames(PropertyChange propertyChange)
        {
            string itemName;
            string originalValue = propertyChange.OriginalValue;
            string currentValue = propertyChange.CurrentValue;
            switch (propertyChange.ItemName)
            {
                case "CATEGORY_IDENTIFIER": itemName = "Category"; break;
                case "EYETALK_BOOKCODE": itemName = "Eyetalk Bookcode"; break;
                case "EYETALK_PERMID": itemName = "Eyetalk Perm ID"; break;
                case "DESCRIPTION": itemName = "Description"; break;
                case "INSTITUTION_IDENTIFIER": itemName = "Default Institution"; break;
                case "IS_GIFT_VOUCHER": itemName = "Gift Voucher"; break;
                case "IS_GST": itemName = "Taxable"; break;
                case "IS_VTE": itemName = "VTE"; break;
                case "HEALTH_FUND": itemName = "Health Fund Number"; break;
                case "NOTES": itemName = "Notes"; break;
                case "NPO_MEMBER_DISCOUNT": itemName = "Member Discount"; break;
                case "SUPPLIER_IDENTIFIER": itemName = "Supplier"; break;
                case "SUPPLIER_STOCK_CODE": itemName = "Supplier Stock Code"; break;
                case "WEB_ADDRESS": itemName = "Web Address"; break;
                case "QOH": itemName = "QOH"; break;
                // Money fields that have a value are run through FormatDecimalString with 2
                // decimal places and prefixed with a dollar sign; blank values stay blank.
                case "COSTINC":
                    itemName = "Cost (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "COSTEX":
                    itemName = "Cost (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "SELLINC":
                    itemName = "Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "MEMBER_SELLINC":
                    itemName = "Member Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "LISTPRICEEX":
                    itemName = "List Price (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "RRPINC":
                    itemName = "RRP (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = "$" + Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = "$" + Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "CONSIGNMENT": itemName = "Consignment"; break;
                case "INVENTORY": itemName = "Inventory Item"; break;
                case "FAVOURITE": itemName = "Favourite"; break;
                case "INACTIVE": itemName = "Inactive"; break;
                // Any column not listed above keeps its raw name as the label.
                default: itemName = propertyChange.ItemName; break;
            }

            // A new object is returned, so the incoming change itself is not modified.
            return new PropertyChange
            {
                ItemName = itemName,
                OriginalValue = originalValue,
                CurrentValue = currentValue,
                BranchIdentifier = propertyChange.BranchIdentifier,
                QOH = propertyChange.QOH
            };
        }
    }
}
