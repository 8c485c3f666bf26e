/*
 * Creates, replaces and patches solution stock items over OData, and records each change in the
 * same database transaction. Post, Put and Patch all funnel into ProcessRequest. It authorizes the
 * caller and builds a SolutionModel: for a create it is the posted body, and for an update the
 * stored record is converted by Transform and then has the delta applied. ModelIsValid then checks
 * the model, and Transfer copies it onto the tracked SOLUTION entity, including one
 * SOLUTIONS_BRANCH row per branch and QOH audit rows. SaveChangesAsync saves the entity and the
 * stock-item transaction log, using a key of 0 to tell a create from an update.
 */
using Common.ReferenceData;
using Common.Utils;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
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
    /// Relies on the shared db context, error field and Username from its base. Validation failures
    /// are reported through error before a BadRequest is thrown.
    /// </summary>
    public class SolutionController : StockItemBaseODataController
    {
        #region Public Methods

        /// <summary>
        /// Creates a new Solution record.
        /// </summary>
        /// <param name="model">The Solution data.</param>
        /// <returns>An updated odata object for the new record.</returns>
        public async Task<IHttpActionResult> Post(SolutionModel model)
        {
            // Key 0 and a null delta mark a create. SaveChangesAsync later relies on key 0 to log
            // "Item created" and TransactionType.Added.
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates a record.
        /// </summary>
        /// <param name="key">The key for the record to be updated.</param>
        /// <param name="delta">The new data that will replace the data in the record.</param>
        /// <returns>An updated odata object for the record with the new changes.</returns>
        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<SolutionModel> delta)
        {
            // The model is null here because ProcessRequest rebuilds it from the stored record
            // before applying the delta.
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        /// <summary>
        /// Patches a record.
        /// </summary>
        /// <param name="key">The key for the record to be updated.</param>
        /// <param name="delta">The data that will be updated in the record.</param>
        /// <returns>An updated odata object for the record with the new changes.</returns>
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<SolutionModel> delta)
        {
            // Shares the PUT path, but validation only looks at the fields the patch changed, and
            // Transfer writes only the branch values the request supplied.
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }
        #endregion

        #region Private Methods
        
        /// <summary>
        /// Checks to see if the model is valid (e.g. barcode exists and is unique).
        /// </summary>
        /// <param name="model">The model to be checked.</param>
        /// <returns>A boolean value representing whether the model is valid (true) or invalid (false).</returns>
        private bool ModelIsValid(SolutionModel model, IEnumerable<string> changedPropertyNames, HttpMethodType method)
        {
            // A create trims and uppercases the barcode in place before checking it, so " ab12 "
            // is checked and stored as "AB12". Updates never check the barcode, and Transfer
            // writes BARCODE only on POST. A branch identifier is checked only on PUT or PATCH and
            // only when one is given. That check passes null instead of the changed names, so it
            // is not skipped for patches.
            if (method == HttpMethodType.POST)
            {
                //Perform uppercase formatting.
                model.BARCODE = model.BARCODE?.Trim().ToUpper();
                
                // POST passes null changed names, so the barcode is checked in full.
                if (BarcodeIsInvalid(model.BARCODE, changedPropertyNames)) { return false; }
            }
            else
            {
                //Branch Identifier is left empty when adding a new Solution record.
                if (model.BRANCH_INFO != null && !string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER) &&
                    ValueIsNotFound("BRANCH_INFO.BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)), null)) { return false; }
            }

            //Check properties that are common for POST, PUT and PATCH.
            if (ValueIsMissing("DESCRIPTION", model.DESCRIPTION, changedPropertyNames)) { return false; }
            else if (ValueIsMissing("CATEGORY_IDENTIFIER", model.CATEGORY_IDENTIFIER, changedPropertyNames)) { return false; }
            else if (ValueIsNotFound("CATEGORY_IDENTIFIER", db.ITEMCATEGORies.Any(b => b.IDENTIFIER.Equals(model.CATEGORY_IDENTIFIER)), changedPropertyNames)) return false;
            else if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER, changedPropertyNames)) { return false; }
            else if (ValueIsNotFound("SUPPLIER_IDENTIFIER", db.SUPPLIERs.Any(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), changedPropertyNames)) return false;
            else if (!string.IsNullOrWhiteSpace(model.INSTITUTION_IDENTIFIER) &&
                    ValueIsNotFound("INSTITUTION_IDENTIFIER", db.INSTITUTIONS.Any(b => b.IDENTIFIER.Equals(model.INSTITUTION_IDENTIFIER)), changedPropertyNames)) return false;

            // The else-if chain stops at the first failure, so only one reason is reported. A
            // missing value is tested before its lookup, so a blank category reports as missing,
            // not as not found. INSTITUTION_IDENTIFIER is optional and only looked up when it is
            // non-blank.
            return true;
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="key">The key for the record.</param>
        /// <param name="delta">The changed data.</param>
        /// <param name="model">The new data.</param>
        /// <param name="method">The HTTP method.</param>
        /// <returns>An action result.</returns>
        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<SolutionModel> delta, SolutionModel model, HttpMethodType method)
        {
            // Authorization runs before any database read or write, for every method.
            AuthenticateUser(ApiResource.Solutions, method);
            // This placeholder is filled by Transfer on POST. For PUT and PATCH it is replaced by
            // the loaded entity.
            var solution = new SOLUTION();

            switch (method)
            {
                case HttpMethodType.POST:
                    // Both checks throw the same BadRequest, using whatever code and message the
                    // failing check left in error.
                    if (RequestIsInvalid(model)) { throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message); }
                    else if (!ModelIsValid(model, null, method)) { throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message); }

                    // Transfer runs before Add so the new entity already carries its stamps and
                    // branch rows when it starts being tracked.
                    Transfer(model, solution, method);
                    db.SOLUTIONS.Add(solution);
                    break;
                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    // Only the delta is checked here. The merged model is validated after it has
                    // been built from the stored record.
                    if (RequestIsInvalid(delta)) { throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message); }
                    
                    // Lets SOLUTIONS_BRANCH load on first access in Transfer, so existing branch
                    // rows are matched rather than added again.
                    db.Configuration.LazyLoadingEnabled = true;
                    // FindAsync looks up by primary key, so the returned entity is tracked and
                    // later edits become pending changes.
                    solution = await db.SOLUTIONS.FindAsync(key).ConfigureAwait(false);

                    // A missing record returns 404 before the lock check or any change is made.
                    if (solution == null) { return NotFound(); }

                    // Runs after existence is confirmed and before the entity is modified.
                    await CheckRecordIsLockedAsync("SOLUTIONS", key).ConfigureAwait(false);

                    // Transform does not fill BRANCH_INFO. After the delta is applied, branch data
                    // therefore holds only what the request sent.
                    model = Transform(solution);
                    
                    // In Web API OData, Delta.Put resets properties the request omitted to their
                    // defaults, while Patch copies only changed ones. A PUT without DESCRIPTION
                    // therefore ends with a null description and fails validation.
                    if (method == HttpMethodType.PUT) { delta.Put(model); }
                    else { delta.Patch(model); }

                    // The changed-property names let the shared checks skip fields a patch did
                    // not touch.
                    if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), method)) { throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message); }

                    // Writing the merged model onto the tracked entity lets the change tracker see
                    // old and new values, which SaveChangesAsync reads for the audit descriptions.
                    Transfer(model, solution, method);
                    break;
            }

            // For PUT and PATCH a non-zero key makes the save log a modification rather than a
            // creation.
            return await SaveChangesAsync(key, solution, method).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies only the editable scalar fields. Barcode is included, but stamps, CATALOG,
        /// STOCK_TYPE and branch data are left out, so the model starts from the stored values.
        /// </summary>
        private static SolutionModel Transform(SOLUTION solution)
        {
            return new SolutionModel()
            {
                BARCODE = solution.BARCODE,
                CATEGORY_IDENTIFIER = solution.CATEGORY_IDENTIFIER,
                DESCRIPTION = solution.DESCRIPTION,
                EYETALK_BOOKCODE = solution.EYETALK_BOOKCODE,
                EYETALK_PERMID = solution.EYETALK_PERMID,
                HEALTH_FUND = solution.HEALTH_FUND,
                INSTITUTION_IDENTIFIER = solution.INSTITUTION_IDENTIFIER, 
                IS_GST = solution.IS_GST,
                NOTES = solution.NOTES,
                NPO_MEMBER_DISCOUNT = solution.NPO_MEMBER_DISCOUNT,
                SUPPLIER_IDENTIFIER = solution.SUPPLIER_IDENTIFIER, 
                SUPPLIER_STOCK_CODE = solution.SUPPLIER_STOCK_CODE,
                WEB_ADDRESS = solution.WEB_ADDRESS
            };
        }

        /// <summary>
        /// Transfers the model data to the solution.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="solution">The solution to add details to.</param>
        /// <param name="method">The method.</param>
        private void Transfer(SolutionModel model, SOLUTION solution, HttpMethodType method)
        {
            // Only a create sets the add stamps, clears the edit stamps, stores the barcode and
            // fixes CATALOG and STOCK_TYPE.
            if (method.Equals(HttpMethodType.POST))
            {
                solution.DATE_ADDED = GetLanlazoAddEditDate();
                solution.USER_ADDED = Username;
                solution.USER_EDITED = null;
                solution.DATE_EDITED = null;
                solution.BARCODE = model.BARCODE;
                solution.CATALOG = false;
                solution.STOCK_TYPE = (int)StockType.Solution;
            }
            else
            {
                // Updates stamp only the edit fields and leave the add stamps and barcode
                // untouched.
                solution.DATE_EDITED = GetLanlazoAddEditDate();
                solution.USER_EDITED = Username;
            }
            
            // Copied for every method. For PATCH the model was merged from the stored record
            // first, so untouched fields are written back unchanged.
            solution.DESCRIPTION = model.DESCRIPTION;
            solution.CATEGORY_IDENTIFIER = model.CATEGORY_IDENTIFIER;
            solution.EYETALK_BOOKCODE = model.EYETALK_BOOKCODE;
            solution.EYETALK_PERMID = model.EYETALK_PERMID;
            solution.INSTITUTION_IDENTIFIER = model.INSTITUTION_IDENTIFIER;
            solution.IS_GST = model.IS_GST;
            solution.HEALTH_FUND = model.HEALTH_FUND;
            solution.NOTES = model.NOTES;
            solution.NPO_MEMBER_DISCOUNT = model.NPO_MEMBER_DISCOUNT;
            solution.SUPPLIER_IDENTIFIER = model.SUPPLIER_IDENTIFIER;
            solution.SUPPLIER_STOCK_CODE = model.SUPPLIER_STOCK_CODE;
            solution.WEB_ADDRESS = model.WEB_ADDRESS;
            
            //Include all missing SOLUTIONS_BRANCH records.
            foreach (var branch in db.BRANCHes.ToList())
            {
                // Adds a row for each branch that has none. For example, with three branches and
                // one existing row, two rows are added. Because this runs on every call, branches
                // created later gain a row at the next update.
                if (!solution.SOLUTIONS_BRANCH.Any(cb => cb.BRANCH_IDENTIFIER == branch.IDENTIFIER)) { solution.SOLUTIONS_BRANCH.Add(new SOLUTIONS_BRANCH() { BRANCH_IDENTIFIER = branch.IDENTIFIER }); }
            }

            //Transfer branch-related data.
            if (model.BRANCH_INFO != null)
            {
                //Update all records if POST or no branch identifier was provided.
                var records = method.Equals(HttpMethodType.POST) || string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER) ?
                                    solution.SOLUTIONS_BRANCH.ToList() :
                                    new List<SOLUTIONS_BRANCH>() { solution.SOLUTIONS_BRANCH.First(cb => cb.BRANCH_IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)) };

                // On POST, or when no branch identifier is given, every branch row is updated.
                // Otherwise only the row for the branch checked by ModelIsValid is updated, and
                // that row was ensured just above.
                foreach (var x in records)
                {
                    // The stored quantity is captured before any overwrite, with null read as 0.
                    // It feeds the PATCH fallback and the audit comparison.
                    var preQOH = x.QOH.GetValueOrDefault();

                    if (method.Equals(HttpMethodType.POST))
                    {
                        // Branch rows are stamped with DateTime.Now formatted to milliseconds, not
                        // with GetLanlazoAddEditDate as the solution itself is.
                        x.DATE_ADDED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        x.USER_ADDED = Username;
                    
                        // Reorder settings are set only on create, so updates never change them.
                        x.REORDER_LEVEL = model.BRANCH_INFO.REORDER_LEVEL;
                        x.REORDER_QUANTITY = model.BRANCH_INFO.REORDER_QUANTITY;
                        x.COUNTED = false;
                    }
                    else
                    {
                        x.DATE_EDITED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        x.USER_EDITED = Username;
                    }

                    // PATCH writes only the branch values the request supplied. A null value keeps
                    // the stored one.
                    if (method.Equals(HttpMethodType.PATCH))
                    {
                        if (model.BRANCH_INFO.COSTINC.HasValue) { x.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.Value); }
                        if (model.BRANCH_INFO.COSTEX.HasValue) { x.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.Value); }
                        if (model.BRANCH_INFO.SELLINC.HasValue) { x.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.Value); }
                        if (model.BRANCH_INFO.MEMBER_SELLINC.HasValue) { x.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.Value); }
                        if (model.BRANCH_INFO.LISTPRICEEX.HasValue) { x.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.Value); }
                        if (model.BRANCH_INFO.RRPINC.HasValue) { x.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.Value); }

                        if (model.BRANCH_INFO.INVENTORY.HasValue) { x.INVENTORY = model.BRANCH_INFO.INVENTORY; }
                        if (model.BRANCH_INFO.INACTIVE.HasValue) { x.INACTIVE = model.BRANCH_INFO.INACTIVE; }
                        if (model.BRANCH_INFO.FAVOURITE.HasValue) { x.FAVOURITE = model.BRANCH_INFO.FAVOURITE; }
                        
                        // Uses INVENTORY after the update. If the stored QOH is 5 and the patch
                        // sets INVENTORY true without a QOH, the QOH stays 5. If the patch sets
                        // INVENTORY false, the QOH becomes 0.
                        x.QOH = x.INVENTORY.GetValueOrDefault() ? model.BRANCH_INFO.QOH.GetValueOrDefault(preQOH) : 0;
                    }
                    else
                    {
                        // POST and PUT write every branch value, so an omitted price becomes 0.
                        // For example, a PUT whose BRANCH_INFO lacks COSTINC zeroes it.
                        x.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC.GetValueOrDefault());
                        x.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX.GetValueOrDefault());
                        x.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC.GetValueOrDefault());
                        x.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC.GetValueOrDefault());
                        x.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX.GetValueOrDefault());
                        x.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC.GetValueOrDefault());

                        x.CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT.GetValueOrDefault();
                        x.INVENTORY = model.BRANCH_INFO.INVENTORY.GetValueOrDefault();
                        x.INACTIVE = model.BRANCH_INFO.INACTIVE.GetValueOrDefault();
                        x.FAVOURITE = model.BRANCH_INFO.FAVOURITE.GetValueOrDefault();
                        // A quantity only counts for inventory items. QOH 10 sent with INVENTORY
                        // null is stored as 0.
                        x.QOH = x.INVENTORY.GetValueOrDefault() ? model.BRANCH_INFO.QOH.GetValueOrDefault() : 0;
                    }

                    // Audits only a real change on an inventory item, taking the request's flag
                    // before the stored one. For example, preQOH 4 and a requested QOH 7 give QTY
                    // 3, PRE_QOH 4 and POST_QOH 7.
                    if (x.QOH.GetValueOrDefault() != preQOH && (model.BRANCH_INFO.INVENTORY ?? x.INVENTORY).GetValueOrDefault())
                    {
                        // Added to the same context, so the audit row is saved and rolled back
                        // together with the solution.
                        db.QOH_AUDIT.Add(new QOH_AUDIT()
                        {
                            DATE_ADDED = GetLanlazoAddEditDate(),
                            USER_ADDED = Username,
                            BRANCH_IDENTIFIER = x.BRANCH_IDENTIFIER,
                            TYPE = (long)QOHAuditStockTransactionTypes.Manual,
                            QTY = model.BRANCH_INFO.QOH.GetValueOrDefault() - preQOH,
                            PRE_QOH = preQOH,
                            POST_QOH = model.BRANCH_INFO.QOH.GetValueOrDefault(),
                            BARCODE = solution.BARCODE,
                            SUPPLIER_STOCK_CODE = solution.SUPPLIER_STOCK_CODE,
                            INVENTORY_DESCRIPTION = solution.DESCRIPTION,
                            INVENTORY_TYPE = (long)StockType.Solution,
                            DISPLAY = false,
                            CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT.GetValueOrDefault(),
                            SUPPLIER_IDENTIFIER = solution.SUPPLIER_IDENTIFIER
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Used after a concurrency failure to tell a deleted record, which returns 404, from a
        /// conflicting edit.
        /// </summary>
        private bool SolutionExists(long key)
        {
            return db.SOLUTIONS.Any(e => e.ID == key);
        }

        /// <summary>
        /// Processes a post, put or patch request.
        /// </summary>
        /// <param name="key">The key value for the record that has been updated.</param>
        /// <param name="record">The solution record being saved.</param>
        /// <param name="method">The method.</param>
        /// <returns>An action result.</returns>
        private async Task<IHttpActionResult> SaveChangesAsync(long key, SOLUTION record, HttpMethodType method)
        {
            // One transaction spans both saves, so the item and its transaction log commit
            // together or not at all.
            var transactionDescriptions = new List<TransactionDescription>();
            using (var dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // A creation is logged with a single description instead of per-field changes.
                    if (key.Equals(0))
                    {
                        transactionDescriptions.Add(new TransactionDescription() { Description = "Item created" });
                    }
                    else
                    {
                        // Changes are collected before the first save, while the context still
                        // holds pending edits. After SaveChanges accepts them, the original values
                        // are no longer distinguishable.
                        foreach (var change in GetPropertyChanges())
                        {
                            // Swaps column names for display labels and formats money values
                            // before building the description.
                            var appChange = GetPropertyApplicationNames(change);

                            transactionDescriptions.Add(new TransactionDescription()
                            {
                                Description = TransactionAction.Updated(new Tuple<string,string,string>(appChange.ItemName, appChange.OriginalValue, appChange.CurrentValue)),
                                BranchIdentifier = appChange.BranchIdentifier,
                                QOH = appChange.QOH
                            });
                        }
                    }

                    //Save database changes.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    //Add Transactions.
                    AddStockTransactions(new List<StockItemTransaction>() { new StockItemTransaction() {
                        // The first save has already run, so on POST record.ID holds the generated
                        // key logged here. The second save writes these transaction records.
                        UserAdded = Username,
                        TransactionType = key.Equals(0) ? TransactionType.Added : TransactionType.Modified,
                        StockType = StockType.Solution,
                        StockId = record.ID,
                        Barcode = record.BARCODE,
                        Changes = transactionDescriptions.Distinct().ToList()
                    }});

                    //Save transaction records to database.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    //Save all changes.
                    dbTransaction.Commit();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // A record deleted by someone else is reported as 404 rather than as a save
                    // error.
                    if (!SolutionExists(key))
                    {
                        return NotFound();
                    }
                    else
                    {
                        // Each catch stores the failure in error and rolls back. Execution then
                        // continues to GetActionResult instead of rethrowing.
                        error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                        dbTransaction.Rollback();
                    }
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

            // Reached on success and on handled failures alike. For a successful POST, record.ID
            // is the key generated by the save.
            return GetActionResult(record.ID, method);
        }

        /// <summary>
        /// Gets an updated property change with the application name and the formatted original and current values.
        /// </summary>
        /// <param name="propertyChange">The property change.</param>
        /// <returns>An updated property change.</returns>
        private static PropertyChange GetPropertyApplicationNames(PropertyChange propertyChange)
        {
            // Values start as the raw change. Only money fields are reformatted below.
            string updatedItemName = null;
            string updatedItemOriginalValue = propertyChange.OriginalValue;
            string updatedItemCurrentValue = propertyChange.CurrentValue;

            // Maps entity column names to the labels shown in the transaction log. Branch-level
            // columns such as QOH, prices and flags are covered as well as solution columns.
            switch (propertyChange.ItemName)
            {
                case "CATEGORY_IDENTIFIER":
                    updatedItemName = "Category";
                    break;
                case "DESCRIPTION":
                    updatedItemName = "Description";
                    break;
                case "EYETALK_BOOKCODE":
                    updatedItemName = "Eyetalk Bookcode";
                    break;
                case "EYETALK_PERMID":
                    updatedItemName = "Eyetalk Perm ID";
                    break;
                case "HEALTH_FUND":
                    updatedItemName = "Health Fund Number";
                    break;
                case "INSTITUTION_IDENTIFIER":
                    updatedItemName = "Default Institution";
                    break;
                case "IS_GST":
                    updatedItemName = "Taxable";
                    break;
                case "NOTES":
                    updatedItemName = "Notes";
                    break;
                case "NPO_MEMBER_DISCOUNT":
                    updatedItemName = "Member Discount";
                    break;
                case "SUPPLIER_IDENTIFIER":
                    updatedItemName = "Supplier";
                    break;
                case "SUPPLIER_STOCK_CODE":
                    updatedItemName = "Supplier Stock Code";
                    break;
                case "WEB_ADDRESS":
                    updatedItemName = "Web Address";
                    break;
                case "QOH":
                    updatedItemName = "QOH";
                    break;
                case "COSTINC":
                    updatedItemName = "Cost (Inc-Tax)";

                    // Blank values are left as they are, so a value set for the first time shows
                    // an empty original. Non-blank values get "$" prepended to
                    // FormatDecimalString's two-place form.
                    if (!string.IsNullOrWhiteSpace(updatedItemOriginalValue))
                    {
                        updatedItemOriginalValue = "$" + Formats.FormatDecimalString(updatedItemOriginalValue, 2);
                    }

                    if (!string.IsNullOrWhiteSpace(updatedItemCurrentValue))
                    {
                        updatedItemCurrentValue = "$" + Formats.FormatDecimalString(updatedItemCurrentValue, 2);
                    }

                    break;
                case "COSTEX":
                    updatedItemName = "Cost (Ex-Tax)";

                    if (!string.IsNullOrWhiteSpace(updatedItemOriginalValue))
                    {
                        updatedItemOriginalValue = "$" + Formats.FormatDecimalString(updatedItemOriginalValue, 2);
                    }

                    if (!string.IsNullOrWhiteSpace(updatedItemCurrentValue))
                    {
                        updatedItemCurrentValue = "$" + Formats.FormatDecimalString(updatedItemCurrentValue, 2);
                    }

                    break;
                case "SELLINC":
                    updatedItemName = "Sell (Inc-Tax)";

                    if (!string.IsNullOrWhiteSpace(updatedItemOriginalValue))
                    {
                        updatedItemOriginalValue = "$" + Formats.FormatDecimalString(updatedItemOriginalValue, 2);
                    }

                    if (!string.IsNullOrWhiteSpace(updatedItemCurrentValue))
                    {
                        updatedItemCurrentValue = "$" + Formats.FormatDecimalString(updatedItemCurrentValue, 2);
                    }

                    break;
                case "MEMBER_SELLINC":
                    updatedItemName = "Member Sell (Inc-Tax)";

                    if (!string.IsNullOrWhiteSpace(updatedItemOriginalValue))
                    {
                        updatedItemOriginalValue = "$" + Formats.FormatDecimalString(updatedItemOriginalValue, 2);
                    }

                    if (!string.IsNullOrWhiteSpace(updatedItemCurrentValue))
                    {
                        updatedItemCurrentValue = "$" + Formats.FormatDecimalString(updatedItemCurrentValue, 2);
                    }

                    break;
                case "LISTPRICEEX":
                    updatedItemName = "List Price (Ex-Tax)";

                    if (!string.IsNullOrWhiteSpace(updatedItemOriginalValue))
                    {
                        updatedItemOriginalValue = "$" + Formats.FormatDecimalString(updatedItemOriginalValue, 2);
                    }

                    if (!string.IsNullOrWhiteSpace(updatedItemCurrentValue))
                    {
                        updatedItemCurrentValue = "$" + Formats.FormatDecimalString(updatedItemCurrentValue, 2);
                    }

                    break;
                case "RRPINC":
                    updatedItemName = "RRP (Inc-Tax)";

                    if (!string.IsNullOrWhiteSpace(updatedItemOriginalValue))
                    {
                        updatedItemOriginalValue = "$" + Formats.FormatDecimalString(updatedItemOriginalValue, 2);
                    }

                    if (!string.IsNullOrWhiteSpace(updatedItemCurrentValue))
                    {
                        updatedItemCurrentValue = "$" + Formats.FormatDecimalString(updatedItemCurrentValue, 2);
                    }

                    break;
                case "CONSIGNMENT":
                    updatedItemName = "Consignment";
                    break;
                case "INVENTORY":
                    updatedItemName = "Inventory Item";
                    break;
                case "FAVOURITE":
                    updatedItemName = "Favourite";
                    break;
                case "INACTIVE":
                    updatedItemName = "Inactive";
                    break;

                // Unlisted columns keep their raw column name as the label.
                default:
                    updatedItemName = propertyChange.ItemName;
                    break;
            }

            // Returns a new instance, so the caller's change is not modified. Branch and QOH
            // details pass through unchanged for the transaction description.
            return new PropertyChange()
            {
                ItemName = updatedItemName,
                OriginalValue = updatedItemOriginalValue,
                CurrentValue = updatedItemCurrentValue,
                BranchIdentifier = propertyChange.BranchIdentifier,
                QOH = propertyChange.QOH
            };
        }
        #endregion
    }
}
