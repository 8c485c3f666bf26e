/*
 * Handles OData create, full replace and partial update of contact lens tint stock items. Post,
 * Put and Patch all go through ProcessRequest, which checks access, validates, copies the data
 * onto a CONTACTLENS_TINT entity with Transfer and then calls SaveChangesAsync. For updates the
 * stored row is first turned into a model by Transform, the delta is applied to that model, and
 * the merged model is validated before Transfer copies it back. SaveChangesAsync saves the entity
 * and a stock transaction inside one database transaction, and GetPropertyApplicationNames gives
 * the transaction readable labels. Transfer also makes sure the item has a branch row for every
 * branch and sets prices and flags on some or all of those rows.
 */
using Common.ReferenceData;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Uses the inherited db context for lookups, validation queries and saves, so all the work in
    /// one request goes through the same context.
    /// </summary>
    public class ContactLensTintController : StockItemBaseODataController
    {
        /// <summary>
        /// Passes key 0 and no delta, and SaveChangesAsync reads key 0 as a creation.
        /// </summary>
        public async Task<IHttpActionResult> Post(ContactLensTintModel model)
        {
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Delta.Put is applied to a model filled from the stored row, so fields missing from the
        /// body take the values held by the delta's own instance, not the stored ones.
        /// </summary>
        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<ContactLensTintModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// MERGE is accepted along with PATCH, and both take the partial-update path.
        /// </summary>
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<ContactLensTintModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// The key matters only for PUT and PATCH. For POST the new tint created here is the entity
        /// that gets filled and added. For updates it is replaced by the stored row.
        /// </summary>
        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<ContactLensTintModel> delta, ContactLensTintModel model, HttpMethodType method)
        {
            // Access is checked before any validation or database read.
            AuthenticateUser(ApiResource.ContactLensTints, method);
            CONTACTLENS_TINT tint = new CONTACTLENS_TINT();
            switch (method)
            {
                case HttpMethodType.POST:
                    if (RequestIsInvalid(model))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    // A null list of changed names means every field is checked on creation.
                    if (!ModelIsValid(model, null, method))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    // Transfer runs before Add so that the branch rows it attaches are added
                    // together with the new item.
                    Transfer(model, tint, method);
                    db.CONTACTLENS_TINT.Add(tint);
                    break;

                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    if (RequestIsInvalid(delta))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    // Lazy loading is switched on so that the found entity's
                    // CONTACTLENS_TINT_BRANCH collection can load when Transfer reads it.
                    db.Configuration.LazyLoadingEnabled = true;
                    // If the key has no row, the request ends with NotFound and nothing is
                    // validated or saved.
                    tint = await db.CONTACTLENS_TINT.FindAsync(key).ConfigureAwait(continueOnCapturedContext: false);
                    if (tint == null)
                        return NotFound();
                    // The lock check comes after the row is found and before anything on it is
                    // changed.
                    await CheckRecordIsLockedAsync("CONTACTLENS_TINT", key).ConfigureAwait(continueOnCapturedContext: false);
                    // The delta is applied on top of the stored values, so on PATCH the untouched
                    // fields keep what is in the database.
                    model = Transform(tint);
                    if (method == HttpMethodType.PUT)
                        delta.Put(model);
                    else
                        delta.Patch(model);
                    // The changed property names are passed so that, on Patch, checks can be
                    // limited to the fields the request touched; Put checks every field.
                    if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), method))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    Transfer(model, tint, method);
                    break;
            }
            // Reached only after validation has passed. Update requests for a missing row have
            // already returned NotFound.
            return await SaveChangesAsync(key, tint, method).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// The checks run in order and the first failure returns false. BARCODE is normalised and
        /// checked only on POST. The branch identifier is checked only on PUT and PATCH, because
        /// POST applies BRANCH_INFO to every branch. On PATCH the changed names let the helpers
        /// skip fields the request did not touch.
        /// </summary>
        private bool ModelIsValid(ContactLensTintModel model, IEnumerable<string> changedPropertyNames, HttpMethodType method)
        {
            if (method == HttpMethodType.POST)
            {
                // The normalised value is written back into the model, so the stored barcode is
                // the trimmed, upper-cased one. For example, " ab12 " becomes "AB12". A null
                // barcode stays null.
                model.BARCODE = model.BARCODE?.Trim().ToUpper();
                if (BarcodeIsInvalid(model.BARCODE, changedPropertyNames))
                    return false;
            }
            else if (model.BRANCH_INFO != null && !string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER) && ValueIsNotFound("BRANCH_INFO.BRANCH_IDENTIFIER", db.BRANCHes.Any((BRANCH b) => b.IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)), null))
                return false;
            if (ValueIsMissing("DESCRIPTION", model.DESCRIPTION, changedPropertyNames))
                return false;
            if (ValueIsMissing("CATEGORY_IDENTIFIER", model.CATEGORY_IDENTIFIER, changedPropertyNames))
                return false;
            // The Any query runs before ValueIsNotFound is called, so the database is queried even
            // when the field was not changed.
            if (ValueIsNotFound("CATEGORY_IDENTIFIER", db.ITEMCATEGORies.Any((ITEMCATEGORY b) => b.IDENTIFIER.Equals(model.CATEGORY_IDENTIFIER)), changedPropertyNames))
                return false;
            if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER, changedPropertyNames))
                return false;
            if (ValueIsNotFound("SUPPLIER_IDENTIFIER", db.SUPPLIERs.Any((SUPPLIER b) => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), changedPropertyNames))
                return false;
            return true;
        }

        /// <summary>
        /// Copies only the item-level fields; BRANCH_INFO stays null unless the delta sets it.
        /// </summary>
        private static ContactLensTintModel Transform(CONTACTLENS_TINT tint)
        {
            // BARCODE is copied so the model is complete for validation. Transfer writes it back
            // only on POST, so an update cannot change the stored barcode.
            return new ContactLensTintModel
            {
                ACCOUNT_DESCRIPTION = tint.ACCOUNT_DESCRIPTION,
                DESCRIPTION = tint.DESCRIPTION,
                BARCODE = tint.BARCODE,
                CATEGORY_IDENTIFIER = tint.CATEGORY_IDENTIFIER,
                CIBA_CODE = tint.CIBA_CODE,
                IS_GST = tint.IS_GST,
                MULTI_HEALTH_FUND = tint.MULTI_HEALTH_FUND,
                NOTES = tint.NOTES,
                NPO_MEMBER_DISCOUNT = tint.NPO_MEMBER_DISCOUNT,
                SINGLE_HEALTH_FUND = tint.SINGLE_HEALTH_FUND,
                SUPPLIER_IDENTIFIER = tint.SUPPLIER_IDENTIFIER,
                SUPPLIER_STOCK_CODE = tint.SUPPLIER_STOCK_CODE
            };
        }

        private void Transfer(ContactLensTintModel model, CONTACTLENS_TINT tint, HttpMethodType method)
        {
            // On creation the added stamps are set and the edited stamps are cleared. Updates only
            // set the edited stamps and leave the added stamps alone.
            if (method.Equals(HttpMethodType.POST))
            {
                tint.DATE_ADDED = GetLanlazoAddEditDate();
                tint.USER_ADDED = Username;
                tint.USER_EDITED = null;
                tint.DATE_EDITED = null;
                tint.BARCODE = model.BARCODE;
                // The stock type is fixed at creation and is not touched on update.
                tint.STOCK_TYPE = (int)StockType.ContactLensTint;
            }
            else
            {
                tint.DATE_EDITED = GetLanlazoAddEditDate();
                tint.USER_EDITED = Username;
            }
            // These item-level fields are copied for every method. On PATCH the model already
            // holds the stored values for any field the request did not touch.
            tint.ACCOUNT_DESCRIPTION = model.ACCOUNT_DESCRIPTION;
            tint.DESCRIPTION = model.DESCRIPTION;
            tint.CATEGORY_IDENTIFIER = model.CATEGORY_IDENTIFIER;
            tint.CIBA_CODE = model.CIBA_CODE;
            tint.IS_GST = model.IS_GST;
            tint.MULTI_HEALTH_FUND = model.MULTI_HEALTH_FUND;
            tint.NOTES = model.NOTES;
            tint.NPO_MEMBER_DISCOUNT = model.NPO_MEMBER_DISCOUNT;
            tint.SINGLE_HEALTH_FUND = model.SINGLE_HEALTH_FUND;
            tint.SUPPLIER_IDENTIFIER = model.SUPPLIER_IDENTIFIER;
            tint.SUPPLIER_STOCK_CODE = model.SUPPLIER_STOCK_CODE;
            // Each branch with no row for this item gets one, so every branch, including one added
            // after the item, can hold its own prices and flags.
            foreach (BRANCH branch in db.BRANCHes.ToList())
            {
                // Rows are matched by branch identifier, so running this again on an update adds
                // rows only for branches that are new since the last save.
                if (!tint.CONTACTLENS_TINT_BRANCH.Any(cb => cb.BRANCH_IDENTIFIER == branch.IDENTIFIER))
                {
                    tint.CONTACTLENS_TINT_BRANCH.Add(new CONTACTLENS_TINT_BRANCH
                    {
                        BRANCH_IDENTIFIER = branch.IDENTIFIER
                    });
                }
            }
            // Without BRANCH_INFO, newly added branch rows keep their defaults and existing rows
            // are left unchanged.
            if (model.BRANCH_INFO == null)
                return;
            List<CONTACTLENS_TINT_BRANCH> branches = new List<CONTACTLENS_TINT_BRANCH>();
            // On an update that names a branch, only that branch's row is changed. Otherwise every
            // row is changed, including the rows just added. First will not miss on an update,
            // because validation confirmed that the branch exists and the loop above gave it a
            // row.
            branches = ((!method.Equals(HttpMethodType.POST) && !string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER)) ? new List<CONTACTLENS_TINT_BRANCH>
            {
                tint.CONTACTLENS_TINT_BRANCH.First((CONTACTLENS_TINT_BRANCH cb) => cb.BRANCH_IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER))
            } : tint.CONTACTLENS_TINT_BRANCH.ToList());
            foreach (CONTACTLENS_TINT_BRANCH tintBranch in branches)
            {
                if (method.Equals(HttpMethodType.POST))
                {
                    // Branch stamps are formatted with milliseconds from local time, unlike the
                    // item stamps set from GetLanlazoAddEditDate.
                    tintBranch.DATE_ADDED = Common.Utils.Formats.FormatDate(DateTime.Now, Common.Utils.Formats.DateWithMilliseconds);
                    tintBranch.USER_ADDED = Username;
                }
                else
                {
                    tintBranch.DATE_EDITED = Common.Utils.Formats.FormatDate(DateTime.Now, Common.Utils.Formats.DateWithMilliseconds);
                    tintBranch.USER_EDITED = Username;
                }
                // PATCH overwrites only the values that were sent. PUT and POST set every price
                // and flag, and missing ones become 0 or false. For example, a PATCH carrying only
                // SELLINC changes SELLINC alone, while a PUT with the same body also resets
                // COSTINC, COSTEX and MEMBER_SELLINC to FormatItemValue(0).
                if (method.Equals(HttpMethodType.PATCH))
                {
                    if (model.BRANCH_INFO.COSTINC.HasValue)
                        tintBranch.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.Value);
                    if (model.BRANCH_INFO.COSTEX.HasValue)
                        tintBranch.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.Value);
                    if (model.BRANCH_INFO.SELLINC.HasValue)
                        tintBranch.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.Value);
                    if (model.BRANCH_INFO.MEMBER_SELLINC.HasValue)
                        tintBranch.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.Value);
                    if (model.BRANCH_INFO.INACTIVE.HasValue)
                        tintBranch.INACTIVE = model.BRANCH_INFO.INACTIVE;
                    if (model.BRANCH_INFO.FAVOURITE.HasValue)
                        tintBranch.FAVOURITE = model.BRANCH_INFO.FAVOURITE;
                }
                else
                {
                    tintBranch.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.GetValueOrDefault());
                    tintBranch.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.GetValueOrDefault());
                    tintBranch.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.GetValueOrDefault());
                    tintBranch.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.GetValueOrDefault());
                    tintBranch.INACTIVE = model.BRANCH_INFO.INACTIVE.GetValueOrDefault();
                    tintBranch.FAVOURITE = model.BRANCH_INFO.FAVOURITE.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// Called only after a concurrency failure, to tell a deleted row apart from a conflicting
        /// edit.
        /// </summary>
        private bool ContactLensTintExists(long key)
        {
            return db.CONTACTLENS_TINT.Any((CONTACTLENS_TINT e) => e.ID == key);
        }

        /// <summary>
        /// The change descriptions are built before the first SaveChangesAsync, while the edits are
        /// still pending. Both saves share one transaction, so either the item and its stock
        /// transaction are both committed or both are rolled back.
        /// </summary>
        private async Task<IHttpActionResult> SaveChangesAsync(long key, CONTACTLENS_TINT record, HttpMethodType method)
        {
            List<TransactionDescription> transactionDescriptions = new List<TransactionDescription>();
            using (DbContextTransaction dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // Key 0 comes only from Post, so a new item gets the single description "Item
                    // created" and no per-field changes.
                    if (key.Equals(0L))
                    {
                        transactionDescriptions.Add(new TransactionDescription
                        {
                            Description = "Item created"
                        });
                    }
                    else
                    {
                        foreach (PropertyChange change in GetPropertyChanges())
                        {
                            PropertyChange appChange = GetPropertyApplicationNames(change);
                            transactionDescriptions.Add(new TransactionDescription
                            {
                                Description = TransactionAction.Updated(new Tuple<string, string, string>(appChange.ItemName, appChange.OriginalValue, appChange.CurrentValue)),
                                BranchIdentifier = appChange.BranchIdentifier
                            });
                        }
                    }
                    // The first save assigns record.ID for a new row, and the stock transaction
                    // built next needs that value for StockId.
                    await db.SaveChangesAsync().ConfigureAwait(continueOnCapturedContext: false);
                    AddStockTransactions(new List<StockItemTransaction>
                    {
                        new StockItemTransaction
                        {
                            UserAdded = Username,
                            TransactionType = (key.Equals(0L) ? TransactionType.Added : TransactionType.Modified),
                            StockType = StockType.ContactLensTint,
                            StockId = record.ID,
                            Barcode = record.BARCODE,
                            Changes = (from tr in transactionDescriptions.Distinct()
                                select tr).ToList()
                        }
                    });
                    // The second save writes the stock transaction recorded by
                    // AddStockTransactions, and Commit then makes both saves permanent.
                    await db.SaveChangesAsync().ConfigureAwait(continueOnCapturedContext: false);
                    dbTransaction.Commit();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // If the row no longer exists, the result is NotFound and the transaction is
                    // disposed without an explicit rollback.
                    if (!ContactLensTintExists(key))
                        return NotFound();
                    // Failures are not rethrown. The error is recorded, the transaction is rolled
                    // back, and control falls through to GetActionResult.
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
                catch (DbEntityValidationException ex)
                {
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                    dbTransaction.Rollback();
                }
                catch (Exception ex)
                {
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
            }
            // Reached after a commit and after every caught failure except the NotFound case, so
            // GetActionResult decides the response from the method and record.ID.
            return GetActionResult(record.ID, method);
        }

        /// <summary>
        /// Turns a column name into the label used in the change history. The four price fields get
        /// a dollar sign and are passed to FormatDecimalString with 2. Any name not listed is kept
        /// as it is.
        /// </summary>
        private static PropertyChange GetPropertyApplicationNames(PropertyChange propertyChange)
        {
            string itemName;
            string originalValue = propertyChange.OriginalValue;
            string currentValue = propertyChange.CurrentValue;
            switch (propertyChange.ItemName)
            {
                case "ACCOUNT_DESCRIPTION":
                    itemName = "Invoice Description";
                    break;
                case "CATEGORY_IDENTIFIER":
                    itemName = "Category";
                    break;
                case "CIBA_CODE":
                    itemName = "Ciba Stock Code";
                    break;
                case "DESCRIPTION":
                    itemName = "Description";
                    break;
                case "IS_GST":
                    itemName = "Taxable";
                    break;
                case "MULTI_HEALTH_FUND":
                    itemName = "Health Fund Number (Multiple)";
                    break;
                case "NOTES":
                    itemName = "Notes";
                    break;
                case "NPO_MEMBER_DISCOUNT":
                    itemName = "Member Discount";
                    break;
                case "SINGLE_HEALTH_FUND":
                    itemName = "Health Fund Number (Single)";
                    break;
                case "SUPPLIER_IDENTIFIER":
                    itemName = "Supplier";
                    break;
                case "SUPPLIER_STOCK_CODE":
                    itemName = "Supplier Stock Code";
                    break;
                case "COSTINC":
                    itemName = "Cost (Inc-Tax)";
                    // Blank values are left as they are, so an empty side of the change does not
                    // show as a lone "$".
                    if (!string.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + Common.Utils.Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + Common.Utils.Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "COSTEX":
                    itemName = "Cost (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + Common.Utils.Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + Common.Utils.Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "SELLINC":
                    itemName = "Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + Common.Utils.Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + Common.Utils.Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "MEMBER_SELLINC":
                    itemName = "Member Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue))
                        originalValue = "$" + Common.Utils.Formats.FormatDecimalString(originalValue, 2u);
                    if (!string.IsNullOrWhiteSpace(currentValue))
                        currentValue = "$" + Common.Utils.Formats.FormatDecimalString(currentValue, 2u);
                    break;
                case "FAVOURITE":
                    itemName = "Favourite";
                    break;
                case "INACTIVE":
                    itemName = "Inactive";
                    break;
                // Column names not listed above, including any new ones, appear in the history
                // under their raw names.
                default:
                    itemName = propertyChange.ItemName;
                    break;
            }
            // The branch identifier is carried over so that branch-level changes stay tied to
            // their branch.
            return new PropertyChange
            {
                ItemName = itemName,
                OriginalValue = originalValue,
                CurrentValue = currentValue,
                BranchIdentifier = propertyChange.BranchIdentifier
            };
        }
    }
}
