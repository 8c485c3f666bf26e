/*
 * Creates, replaces and partially updates spectacle lens add-on stock items through OData. Post,
 * Put and Patch all go through ProcessRequest, which authenticates, validates, copies the request
 * onto the entity with Transfer and persists it with SaveChangesAsync. For Put and Patch, the
 * stored entity is first turned into a model by Transform and the delta is applied to that model,
 * so validation sees the merged state rather than the raw request. Failed checks leave their
 * details in the shared error field, which becomes a 400 response. Saving writes the item and an
 * audit stock transaction inside one database transaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Common.ReferenceData;
using Common.Utils;
using SolneLia.Models;
using Common.Utils.Http;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class SpectacleLensAddonController : StockItemBaseODataController
    {
        /// <summary>
        /// Passes key 0, which SaveChangesAsync reads as a create, so it records "Item created" and
        /// the Added transaction type.
        /// </summary>
        public async Task<IHttpActionResult> Post(SpectacleLensAddonModel model)
        {
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        /// <summary>
        /// Delta.Put copies the sent properties and resets unsent ones to their defaults.
        /// Validation therefore runs against the full replacement, and an omitted BRANCH_INFO stays
        /// null.
        /// </summary>
        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<SpectacleLensAddonModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        /// <summary>
        /// Both verbs route here. Only the properties present in the delta overwrite the stored
        /// values.
        /// </summary>
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<SpectacleLensAddonModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        #region Process Request
        /// <summary>
        /// Checks the model in order and stops at the first failure, leaving the details in the
        /// shared error for the caller to raise. On Patch, changedPropertyNames is passed to each
        /// check, while on create and Put it is null.
        /// </summary>
        private bool ModelIsValid(SpectacleLensAddonModel model, IEnumerable<string> changedPropertyNames,
            HttpMethodType method)
        {
            // The barcode is normalised and checked only on create, because Transfer writes
            // BARCODE only for POST. For example, " ab12 " is stored as "AB12".
            if (method.Equals(HttpMethodType.POST))
            {
                model.BARCODE = model.BARCODE?.Trim().ToUpper();

                if (BarcodeIsInvalid(model.BARCODE, changedPropertyNames))
                {
                    return false;
                }
            }
            else if (model.BRANCH_INFO != null && !String.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER) &&
                ValueIsNotFound("BRANCH_INFO.BRANCH_IDENTIFIER", 
                    db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)), null))
            {
                // Reached on Put or Patch when BRANCH_INFO names a branch that is not in BRANCHes.
                // This check passes null instead of the changed names. It protects Transfer, which
                // picks that branch's row with First.
                return false;
            }

            if (ValueIsMissing("DESCRIPTION", model.DESCRIPTION, changedPropertyNames))
            {
                return false;
            }

            if (ValueIsMissing("CATEGORY_IDENTIFIER", model.CATEGORY_IDENTIFIER, changedPropertyNames))
            {
                return false;
            }

            // The Any query is an argument, so it runs before ValueIsNotFound decides anything.
            // Every request therefore costs one category lookup.
            if (ValueIsNotFound("CATEGORY_IDENTIFIER", 
                db.ITEMCATEGORies.Any(b => b.IDENTIFIER.Equals(model.CATEGORY_IDENTIFIER)), changedPropertyNames))
            {
                return false;
            }

            if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER, changedPropertyNames))
            {
                return false;
            }

            if (ValueIsNotFound("SUPPLIER_IDENTIFIER", db.SUPPLIERs.Any(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), 
                changedPropertyNames))
            {
                return false;
            }

            // The institution is optional. A blank value skips the lookup entirely.
            if (!String.IsNullOrWhiteSpace(model.INSTITUTION_IDENTIFIER) && ValueIsNotFound("INSTITUTION_IDENTIFIER",
                db.INSTITUTIONS.Any(b => b.IDENTIFIER.Equals(model.INSTITUTION_IDENTIFIER)), changedPropertyNames))
            {
                return false;
            }

            // The coating type is optional, but when given it must match one of the five values
            // exactly. List.Contains is case-sensitive, so "uv" is rejected while "UV" passes.
            if (!String.IsNullOrWhiteSpace(model.VISUSTORE_COATING_TYPE) && ValueIsNotAllowed("VISUSTORE_COATING_TYPE", 
                new List<string>{"COLOR", "UV","ANTIREFLEX","HARD","CLEAN"}.Contains(model.VISUSTORE_COATING_TYPE), 
                changedPropertyNames))
            {
                return false;
            }

            // Reaching here means every check passed, and the shared error was not set by this
            // call.
            return true;
        }

        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<SpectacleLensAddonModel> delta,
            SpectacleLensAddonModel model, HttpMethodType method)
        {
            // Runs before any request parsing, so an unauthorised caller gets no validation
            // feedback.
            AuthenticateUser(ApiResource.SpectacleLensAddons, method);

            // Used as is only on POST. Put and Patch replace it with the stored entity loaded
            // below.
            SPECTACLELENS_ADDON addOn = new SPECTACLELENS_ADDON();

            switch (method)
            {
                case HttpMethodType.POST:
                    {
                        // Structural request checks run before the field rules in ModelIsValid.
                        // Both failures surface as 400 with the same error fields.
                        if (RequestIsInvalid(model))
                        {
                            throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                        }

                        if (!ModelIsValid(model, null, method))
                        {
                            throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                        }

                        Transfer(model, addOn, method);

                        db.SPECTACLELENS_ADDON.Add(addOn);
                        break;
                    }
                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    {
                        if (RequestIsInvalid(delta))
                        {
                            throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                        }

                        // Lazy loading is switched on so that the SPECTACLELENS_ADDON_BRANCH
                        // collection can load on first access when Transfer reads and extends it.
                        db.Configuration.LazyLoadingEnabled = true;
                        addOn = await db.SPECTACLELENS_ADDON.FindAsync(key).ConfigureAwait(false);
                        if (addOn == null)
                        {
                            // A key with no stored item yields 404 before any lock check or
                            // validation.
                            return NotFound();
                        }

                        // The lock check comes after the existence check and before the model is
                        // changed. A locked record stops the update before anything is written.
                        await CheckRecordIsLockedAsync("SPECTACLELENS_ADDON", key).ConfigureAwait(false);

                        // Starting from the stored values means a Patch that omits a field keeps
                        // its current value. BRANCH_INFO starts null, so branch rows are touched
                        // only if the delta supplies it.
                        model = Transform(addOn);

                        if (method.Equals(HttpMethodType.PUT))
                        {
                            delta.Put(model);
                        }
                        else
                        {
                            delta.Patch(model);
                        }

                        // Put validates every rule by passing null. Patch hands over the delta's
                        // changed property names, so the checks can tell which fields the client
                        // sent.
                        if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), method))
                        {
                            throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                        }

                        Transfer(model, addOn, method);

                        break;
                    }
            }

            // POST reaches here with key 0, which drives the create path in SaveChangesAsync.
            return await SaveChangesAsync(key, addOn, method).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps only the header fields. BRANCH_INFO is left null here, so branch pricing changes
        /// only when the request supplies it. IS_GST is nullable on the entity and stays null
        /// when unset.
        /// </summary>
        private static SpectacleLensAddonModel Transform(SPECTACLELENS_ADDON addOn)
        {
            return new SpectacleLensAddonModel
            {
                DESCRIPTION = addOn.DESCRIPTION,
                ACCOUNT_BENEFITS = addOn.ACCOUNT_BENEFITS,
                ACCOUNT_DESCRIPTION = addOn.ACCOUNT_DESCRIPTION,
                BARCODE = addOn.BARCODE,
                CATEGORY_IDENTIFIER = addOn.CATEGORY_IDENTIFIER,
                CR_SURFACING_PRODUCTCODE = addOn.CR_SURFACING_PRODUCTCODE,
                INSTITUTION_IDENTIFIER = addOn.INSTITUTION_IDENTIFIER,
                IS_GST = addOn.IS_GST,
                MULTI_HEALTH_FUND = addOn.MULTI_HEALTH_FUND,
                NOTES = addOn.NOTES,
                NPO_MEMBER_DISCOUNT = addOn.NPO_MEMBER_DISCOUNT,
                SINGLE_HEALTH_FUND = addOn.SINGLE_HEALTH_FUND,
                SUPPLIER_IDENTIFIER = addOn.SUPPLIER_IDENTIFIER,
                SUPPLIER_STOCK_CODE = addOn.SUPPLIER_STOCK_CODE,
                VISUSTORE_COATING_TYPE = addOn.VISUSTORE_COATING_TYPE,
                VISUSTORE_COMMERCIAL_CODE = addOn.VISUSTORE_COMMERCIAL_CODE,
                WINLINX_CODE = addOn.WINLINX_CODE
            };
        }

        /// <summary>
        /// Copies the validated model onto the tracked entity and makes sure every branch has a
        /// pricing row. It then applies BRANCH_INFO to those rows. It changes only the in-memory
        /// entity; nothing is saved here.
        /// </summary>
        private void Transfer(SpectacleLensAddonModel model, SPECTACLELENS_ADDON addOn, HttpMethodType method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                // Create stamps the added fields and clears the edit fields. BARCODE, CATALOG and
                // STOCK_TYPE are set only here, so a Put or Patch can never change them.
                addOn.DATE_ADDED = GetLanlazoAddEditDate();
                addOn.USER_ADDED = Username;
                addOn.USER_EDITED = null;
                addOn.DATE_EDITED = null;

                addOn.BARCODE = model.BARCODE;
                addOn.CATALOG = false;
                addOn.STOCK_TYPE = (int)StockType.SpectacleLensAddon;
            }
            else
            {
                // Updates stamp only the edit fields and leave the added audit fields as they
                // were.
                addOn.DATE_EDITED = GetLanlazoAddEditDate();
                addOn.USER_EDITED = Username;
            }

            // Header fields are copied for every method. On Patch the model already holds stored
            // values merged with the delta, so unchanged fields are rewritten with the same value.
            addOn.DESCRIPTION = model.DESCRIPTION;
            addOn.ACCOUNT_BENEFITS = model.ACCOUNT_BENEFITS;
            addOn.ACCOUNT_DESCRIPTION = model.ACCOUNT_DESCRIPTION;
            addOn.CATEGORY_IDENTIFIER = model.CATEGORY_IDENTIFIER;
            addOn.CR_SURFACING_PRODUCTCODE = model.CR_SURFACING_PRODUCTCODE;
            addOn.INSTITUTION_IDENTIFIER = model.INSTITUTION_IDENTIFIER;
            addOn.IS_GST = model.IS_GST;
            addOn.MULTI_HEALTH_FUND = model.MULTI_HEALTH_FUND;
            addOn.NOTES = model.NOTES;
            addOn.NPO_MEMBER_DISCOUNT = model.NPO_MEMBER_DISCOUNT;
            addOn.SINGLE_HEALTH_FUND = model.SINGLE_HEALTH_FUND;
            addOn.SUPPLIER_IDENTIFIER = model.SUPPLIER_IDENTIFIER;
            addOn.SUPPLIER_STOCK_CODE = model.SUPPLIER_STOCK_CODE;
            addOn.VISUSTORE_COATING_TYPE = model.VISUSTORE_COATING_TYPE;
            addOn.VISUSTORE_COMMERCIAL_CODE = model.VISUSTORE_COMMERCIAL_CODE;
            addOn.WINLINX_CODE = model.WINLINX_CODE;

            // Each branch with no row for this add-on gets one
            foreach (BRANCH branch in db.BRANCHes.ToList())
            {
                // Every branch is loaded on each call. Rows created here carry only
                // BRANCH_IDENTIFIER until the pricing step below fills them.
                if (!addOn.SPECTACLELENS_ADDON_BRANCH.Any(cb => cb.BRANCH_IDENTIFIER == branch.IDENTIFIER))
                {
                    addOn.SPECTACLELENS_ADDON_BRANCH.Add(new SPECTACLELENS_ADDON_BRANCH
                    {
                        BRANCH_IDENTIFIER = branch.IDENTIFIER
                    });
                }
            }

            if (model.BRANCH_INFO != null)
            {
                List<SPECTACLELENS_ADDON_BRANCH> applyBranches;
                // On POST, or when no branch is named, the pricing goes to every row, including
                // rows just added. For example, a Patch naming "B1" changes only B1's row, while a
                // POST naming "B1" prices all branches.
                if (method.Equals(HttpMethodType.POST) || String.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER))
                {
                    applyBranches = addOn.SPECTACLELENS_ADDON_BRANCH.ToList();
                }
                else
                {
                    // First finds a row because ModelIsValid checked that the branch exists and
                    // the loop above gave every branch a row.
                    applyBranches = new List<SPECTACLELENS_ADDON_BRANCH>
                    {
                        addOn.SPECTACLELENS_ADDON_BRANCH.First(cb =>
                            cb.BRANCH_IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER))
                    };
                }
                
                foreach (SPECTACLELENS_ADDON_BRANCH sab in applyBranches)
                {
                    if (method.Equals(HttpMethodType.POST))
                    {
                        // Branch rows use the local clock with milliseconds. The item header uses
                        // GetLanlazoAddEditDate instead.
                        sab.DATE_ADDED = DateTime.Now.FormatDate(Formats.DateWithMilliseconds);
                        sab.USER_ADDED = Username;
                    }
                    else
                    {
                        sab.DATE_EDITED = DateTime.Now.FormatDate(Formats.DateWithMilliseconds);
                        sab.USER_EDITED = Username;
                    }

                    // If PATCH just transfer those that have changed (have values), otherwise transfer all values
                    if (!method.Equals(HttpMethodType.PATCH))
                    {
                        // POST and Put write all six fields, and missing values fall back to 0 or
                        // false. For example, a Put with only SELLINC = 10 sets COSTINC, COSTEX
                        // and MEMBER_SELLINC to FormatItemValue(0) and INACTIVE and FAVOURITE to
                        // false.
                        sab.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.GetValueOrDefault());
                        sab.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.GetValueOrDefault());
                        sab.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.GetValueOrDefault());
                        sab.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.GetValueOrDefault());
                        sab.INACTIVE = model.BRANCH_INFO.INACTIVE.GetValueOrDefault();
                        sab.FAVOURITE = model.BRANCH_INFO.FAVOURITE.GetValueOrDefault();
                    }
                    else
                    {
                        // Null here means the Patch did not send the field, so the stored branch
                        // value is kept.
                        if (model.BRANCH_INFO.COSTINC.HasValue)
                        {
                            sab.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.Value);
                        }

                        if (model.BRANCH_INFO.COSTEX.HasValue)
                        {
                            sab.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.Value);
                        }

                        if (model.BRANCH_INFO.SELLINC.HasValue)
                        {
                            sab.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.Value);
                        }

                        if (model.BRANCH_INFO.MEMBER_SELLINC.HasValue)
                        {
                            sab.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.Value);
                        }

                        if (model.BRANCH_INFO.INACTIVE.HasValue)
                        {
                            sab.INACTIVE = model.BRANCH_INFO.INACTIVE;
                        }

                        if (model.BRANCH_INFO.FAVOURITE.HasValue)
                        {
                            sab.FAVOURITE = model.BRANCH_INFO.FAVOURITE;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used only after a concurrency failure, to tell a row that no longer exists apart from a
        /// conflicting edit.
        /// </summary>
        private bool SpecLensAddonExists(long key)
        {
            return db.SPECTACLELENS_ADDON.Any(e => e.ID.Equals(key));
        }

        private async Task<IHttpActionResult> SaveChangesAsync(long key, SPECTACLELENS_ADDON record, HttpMethodType method)
        {
            // Audit entries are built before saving and attached to the stock transaction after
            // the item row is written.
            List<TransactionDescription> transactionDescriptions = new List<TransactionDescription>();

            using (DbContextTransaction dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // Key 0 marks a create. A create is logged as one entry instead of a list of
                    // field changes.
                    if (key.Equals(0))
                    {
                        transactionDescriptions.Add(new TransactionDescription
                        {
                            Description = "Item created"
                        });
                    }
                    else
                    {
                       // The changes are gathered before the first save, while the context still
                       // holds the values from before this request. Each entry is relabelled for
                       // display and keeps its branch identifier.
                       var changes = GetPropertyChanges();
                        foreach (PropertyChange change in changes)
                        {
                            var appChange = GetPropertyApplicationNames(change);
                            transactionDescriptions.Add(new TransactionDescription
                            {
                                Description = TransactionAction.Updated(new Tuple<string, string, string>(appChange.ItemName,
                                                                  appChange.OriginalValue, appChange.CurrentValue)),
                                BranchIdentifier = appChange.BranchIdentifier
                            });
                        }
                    }

                    // The first save writes the item, so record.ID is available for the stock
                    // transaction that follows.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // The audit transaction is saved separately but inside the same database
                    // transaction. The commit happens only after both saves succeed, so a failure
                    // in either one leaves nothing committed.
                    AddStockTransactions(new List<StockItemTransaction>
                    {
                        new StockItemTransaction
                        {
                            UserAdded = Username,
                            TransactionType = key.Equals(0) ? TransactionType.Added : TransactionType.Modified,
                            StockType = StockType.SpectacleLensAddon,
                            StockId = record.ID,
                            Barcode = record.BARCODE,
                            Changes = transactionDescriptions.Distinct().ToList()
                        }
                    });

                    await db.SaveChangesAsync().ConfigureAwait(false);
                    
                    dbTransaction.Commit();
                }
                catch (DbUpdateConcurrencyException dbEx)
                {
                    // When the item is gone, the caller gets 404 instead of a save error.
                    if (!SpecLensAddonExists(key))
                    {
                        return NotFound();
                    }

                    // Exceptions are not rethrown. The error is recorded, the transaction is
                    // rolled back, and control falls through to GetActionResult.
                    error = ErrorGeneratorLocal.AppendDbSaveException(dbEx);
                    dbTransaction.Rollback();
                }
                catch (DbEntityValidationException valEx)
                {
                    error = ErrorGeneratorLocal.AppendDbValidationException(valEx);
                    dbTransaction.Rollback();
                }
                catch (Exception ex)
                {
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
            }
            
            // The response comes from the record ID and method, which can read the error set by
            // the catch blocks above.
            return GetActionResult(record.ID, method);
        }

        /// <summary>
        /// Turns a column-level change into the labels and values shown in the audit trail. The
        /// input is never modified; a new PropertyChange is returned.
        /// </summary>
        private static PropertyChange GetPropertyApplicationNames(PropertyChange propertyChange)
        {
            string appItem;
            string originalValue = propertyChange.OriginalValue;
            string currentValue = propertyChange.CurrentValue;

            switch (propertyChange.ItemName)
            {
                case "ACCOUNT_BENEFITS":
                    appItem = "Invoice Benefits"; break;
                case "ACCOUNT_DESCRIPTION":
                    appItem = "Invoice Description"; break;
                case "BASE_CURVE":
                    appItem = "Base Curve"; break;
                case "CATEGORY_IDENTIFIER":
                    appItem = "Category"; break;
                case "DESCRIPTION":
                    appItem = "Description"; break;
                case "DIAMETER":
                    appItem = "Diameter"; break;
                case "EYETALK_BOOKCODE":
                    appItem = "Eyetalk Bookcode"; break;
                case "EYETALK_PERMID":
                    appItem = "Eyetalk Perm ID"; break;
                case "IS_GST":
                    appItem = "Taxable"; break;
                case "INSTITUTION_IDENTIFIER":
                    appItem = "Default Institution"; break;
                case "MULTI_HEALTH_FUND":
                    appItem = "Multi Health Fund Number"; break;
                case "NOTES":
                    appItem = "Notes"; break;
                case "NPO_MEMBER_DISCOUNT":
                    appItem = "Member Discount"; break;
                case "SINGLE_HEALTH_FUND":
                    appItem = "Single Health Fund Number"; break;
                case "SUPPLIER_IDENTIFIER":
                    appItem = "Supplier"; break;
                case "SUPPLIER_STOCK_CODE":
                    appItem = "Supplier Stock Code"; break;
                case "COSTINC":
                    // Price columns get a "$" prefix after formatting to two decimals. Blank
                    // values stay blank, so a price set for the first time shows an empty original
                    // and a "$" current value.
                    appItem = "Cost (Inc-Tax)";
                    if (!String.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + originalValue.FormatDecimalString(2);

                    if (!String.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + currentValue.FormatDecimalString(2);

                    break;
                case "COSTEX":
                    appItem = "Cost (Ex-Tax)";
                    if (!String.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + originalValue.FormatDecimalString(2);

                    if (!String.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + currentValue.FormatDecimalString(2);

                    break;
                case "SELLINC":
                    appItem = "Sell (Inc-Tax)";
                    if (!String.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + originalValue.FormatDecimalString(2);

                    if (!String.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + currentValue.FormatDecimalString(2);

                    break;
                case "MEMBER_SELLINC":
                    appItem = "Member Sell (Inc-Tax)";
                    if (!String.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + originalValue.FormatDecimalString(2);

                    if (!String.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + currentValue.FormatDecimalString(2);

                    break;
                case "FAVOURITE":
                    appItem = "Favourite"; break;
                case "INACTIVE":
                    appItem = "Inactive"; break;

                // Columns without a label keep their raw column name, so new fields still appear
                // in the audit with no extra mapping.
                default:
                    appItem = propertyChange.ItemName; break;
            }

            // BranchIdentifier is carried through so that branch price changes stay attached to
            // their branch in the transaction log.
            return new PropertyChange
            {
                ItemName = appItem,
                OriginalValue = originalValue,
                CurrentValue = currentValue,
                BranchIdentifier = propertyChange.BranchIdentifier
            };
        }
        #endregion
    }
}
