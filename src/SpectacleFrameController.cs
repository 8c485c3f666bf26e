/*
 * Creates, replaces and partially updates spectacle frame stock items, including their per-branch
 * rows and audit entries for changes in quantity on hand. Each of the three actions funnels into
 * ProcessRequest. It checks authorisation, builds a new entity or loads the stored one, validates
 * with ModelIsValid and copies values onto the entity with Transfer. SaveChangesAsync then saves
 * inside one database transaction, writes a change history, and builds the response. The methods
 * share the inherited db context, Username and the error field: failed checks end in a BadRequest
 * carrying error.Code and error.Message. GetPropertyApplicationNames turns changed column names
 * and raw values into readable labels for that history.
 */
using Common.ReferenceData;
using Common.Utils;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using Newtonsoft.Json;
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
using SpecFrame = SolneLia.Models.SPECFRAME;

namespace SolneLia.Controllers
{
    /// <summary> Manipulates Spectacle Frame data. </summary>
    public class SpectacleFrameController : StockItemBaseODataController
    {
        /// <summary> Creates a record with the model <paramref name="model"/>. </summary>
        /// <param name="model"> The <see cref="SpectacleFrameModel"/> model containing values to add. </param>
        /// <returns> The <see cref="IHttpActionResult"/> for this <see langword="async"/> operation. </returns>
        public async Task<IHttpActionResult> Post(SpectacleFrameModel model) => await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);

        /// <summary> Updates the record with the given <paramref name="key"/> and model <paramref name="delta"/>. </summary>
        /// <param name="key"> The identity. </param>
        /// <param name="delta"> The <see cref="SpectacleFrameModel"/> model containing changed values to update. </param>
        /// <returns> The <see cref="IHttpActionResult"/> for this <see langword="async"/> operation. </returns>
        public async Task<IHttpActionResult> Put(
            [FromODataUri] long key,
            Delta<SpectacleFrameModel> delta)
            => await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);

        /// <summary> Updates the record with the given <paramref name="key"/> and model <paramref name="delta"/>. </summary>
        /// <param name="key"> The identity. </param>
        /// <param name="delta"> The <see cref="SpectacleFrameModel"/> model containing changed values to update. </param>
        /// <returns> The <see cref="IHttpActionResult"/> for this <see langword="async"/> operation. </returns>
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch(
            [FromODataUri] long key,
            Delta<SpectacleFrameModel> delta)
            => await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);

        /// <summary> Checks the model property values are valid for this instance. </summary>
        /// <param name="model"> The <see cref="SpectacleFrameModel"/> containing values. </param>
        /// <param name="changedPropertyNames"> The <see cref="IEnumerable{T}"/> list of properties that have changes. </param>
        /// <param name="method"> The <see cref="HttpMethodType"/> of the operation. </param>
        /// <returns> <see langword="true"/> if the model properties are valid; otherwise <see langword="false"/>. </returns>
        private bool ModelIsValid(SpectacleFrameModel model, IEnumerable<string> changedPropertyNames, HttpMethodType method)
        {
            // Only a create validates the barcode, because Transfer writes BARCODE only on POST.
            // An update's barcode is never copied back, so it needs no check.
            if (method == HttpMethodType.POST)
            {
                // The barcode is normalised before it is checked, and the normalised value is what
                // Transfer later stores. For example, " ab12 " becomes "AB12". A null barcode
                // stays null because of the null-conditional calls.
                model.BARCODE = model.BARCODE?.Trim().ToUpper();
                if (BarcodeIsInvalid(model.BARCODE, changedPropertyNames)) return false;
            }
            else
            {
                // This check runs only on updates. A missing or blank identifier skips it, and
                // Transfer then applies BRANCH_INFO to every branch row instead of one.
                var branchIdentifier = model.BRANCH_INFO?.BRANCH_IDENTIFIER;
                // Checking here that the branch exists matters later. Transfer uses First() to
                // pick the matching SPECFRAME_BRANCH row, so an unknown identifier must be
                // rejected before that point.
                if (branchIdentifier != null && !string.IsNullOrWhiteSpace(branchIdentifier) && ValueIsNotFound(nameof(model.BRANCH_INFO) + "." + nameof(model.BRANCH_INFO.BRANCH_IDENTIFIER), db.BRANCHes.Any(b => b.IDENTIFIER.Equals(branchIdentifier)))) return false;
            }

            // The checks run in a fixed order and stop at the first failure. Only one problem is
            // reported per request, and later lookups are skipped.
            if (ValueIsMissing(nameof(model.DESCRIPTION), model.DESCRIPTION, changedPropertyNames)) return false;

            if (ValueIsMissing(nameof(model.CATEGORY_IDENTIFIER), model.CATEGORY_IDENTIFIER, changedPropertyNames)) return false;
            // The category must both be present and exist as an ITEMCATEGORY identifier. The same
            // missing-then-not-found pattern follows for the supplier.
            if (ValueIsNotFound(nameof(model.CATEGORY_IDENTIFIER), db.ITEMCATEGORies.Any(b => b.IDENTIFIER.Equals(model.CATEGORY_IDENTIFIER)), changedPropertyNames)) return false;

            if (ValueIsMissing(nameof(model.SUPPLIER_IDENTIFIER), model.SUPPLIER_IDENTIFIER, changedPropertyNames)) return false;
            if (ValueIsNotFound(nameof(model.SUPPLIER_IDENTIFIER), db.SUPPLIERs.Any(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), changedPropertyNames)) return false;

            // Brand, material, construction and institution are optional. A blank value skips the
            // lookup entirely, and only a non-blank value must match an existing row.
            if (!string.IsNullOrWhiteSpace(model.BRAND_IDENTIFIER) && ValueIsNotFound(nameof(model.BRAND_IDENTIFIER), db.FRAMEBRANDS.Any(b => b.IDENTIFIER.Equals(model.BRAND_IDENTIFIER)), changedPropertyNames)) return false;

            // The length check works on the text form of SIZE. A value printed as "52" passes,
            // while one printed as "12345" is five characters and fails.
            if (ValueIsTooLong(nameof(model.SIZE), model.SIZE.ToString(), maximumLength: 4, changedPropertyNames)) return false;

            // The reference-code controller is created once for both the gender and status checks
            // and disposed when the block ends. A code passes only if its lookup returns at least
            // one entry.
            using (var sb = new StaticReferenceCodeController())
            {
                if (ValueIsMissing(nameof(model.GENDER_CODE), model.GENDER_CODE, changedPropertyNames)) return false;
                if (ValueIsNotAllowed(nameof(model.GENDER_CODE), sb.GetStockItemGender(model.GENDER_CODE).Any(), changedPropertyNames)) return false;

                if (ValueIsMissing(nameof(model.STATUS), model.STATUS, changedPropertyNames)) return false;
                if (ValueIsNotAllowed(nameof(model.STATUS), sb.GetStockItemStatuses(model.STATUS).Any(), changedPropertyNames)) return false;
            }

            if (!string.IsNullOrWhiteSpace(model.MATERIAL_IDENTIFIER) && ValueIsNotFound(nameof(model.MATERIAL_IDENTIFIER), db.FRAMEMATERIALS.Any(b => b.IDENTIFIER.Equals(model.MATERIAL_IDENTIFIER)), changedPropertyNames)) return false;
            if (!string.IsNullOrWhiteSpace(model.CONSTRUCTION_IDENTIFIER) && ValueIsNotFound(nameof(model.CONSTRUCTION_IDENTIFIER), db.FRAMECONSTRUCTIONs.Any(b => b.IDENTIFIER.Equals(model.CONSTRUCTION_IDENTIFIER)), changedPropertyNames)) return false;
            if (!string.IsNullOrWhiteSpace(model.INSTITUTION_IDENTIFIER) && ValueIsNotFound(nameof(model.INSTITUTION_IDENTIFIER), db.INSTITUTIONS.Any(b => b.IDENTIFIER.Equals(model.INSTITUTION_IDENTIFIER)), changedPropertyNames)) return false;

            // Reaching here means every check passed. A false return above makes the caller throw
            // BadRequest with whatever error now holds.
            return true;
        }

        /// <summary> Processes the method request. </summary>
        /// <param name="key"> The identity. </param>
        /// <param name="delta"> The <see cref="SpectacleFrameModel"/> delta model to update with the request. </param>
        /// <param name="model"> The <see cref="SpectacleFrameModel"/> model to add with the request. </param>
        /// <param name="method"> The <see cref="HttpMethodType"/> for the operation. </param>
        /// <returns> The <see cref="IHttpActionResult"/> for this <see langword="async"/> operation. </returns>
        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<SpectacleFrameModel> delta, SpectacleFrameModel model, HttpMethodType method)
        {
            // Authorisation against the spectacle frame resource and the request method happens
            // first, before the body is examined or the database is read.
            AuthenticateUser(ApiResource.SpectacleFrames, method);

            // This fresh entity is the target for a create. The update paths replace it with the
            // tracked record loaded by key.
            SpecFrame spectacleFrame = new SpecFrame();

            switch (method)
            {
                case HttpMethodType.POST:
                    // The body is checked for basic validity first, then field by field. Transfer
                    // runs only after both pass, so nothing is added to the context for a rejected
                    // create.
                    if (RequestIsInvalid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    if (!ModelIsValid(model, null, method)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    Transfer(model, spectacleFrame, method);
                    // Adding marks the entity for insert. Its ID is assigned by the save, and
                    // because key is 0 here, SaveChangesAsync records the change history as a
                    // creation.
                    _ = db.SPECFRAMEs.Add(spectacleFrame);
                    break;

                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    // Lazy loading is switched on so that the record's navigation collections,
                    // such as SPECFRAME_BRANCH, can load when Transfer walks them.
                    db.Configuration.LazyLoadingEnabled = true;
                    spectacleFrame = await db.SPECFRAMEs.FindAsync(new object[] { key }).ConfigureAwait(false);
                    // A missing record returns 404 before the lock check or any validation runs.
                    if (spectacleFrame == null) return NotFound();
                    await CheckRecordIsLockedAsync("SPECFRAME", key).ConfigureAwait(false);
                    // Transform fills a model from the stored values so the delta applies over
                    // them. Null columns become 0 or false. For example, a stored DEPTH of null
                    // becomes 0, and Transfer writes 0 back. BRANCH_INFO is not filled here, so on
                    // an update it holds only what the request sent.
                    model = Transform(spectacleFrame);
                    // Put copies every property of the delta, so a property left out of the body
                    // takes its default value. Patch copies only the properties the request
                    // supplied.
                    if (method == HttpMethodType.PUT) delta.Put(model); else delta.Patch(model);
                    // The changed property names let validation take account of what the request
                    // actually changed. A create or a Put passes null instead.
                    if (!ModelIsValid(model, method == HttpMethodType.PUT ? null : delta?.GetChangedPropertyNames(), method)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    // The entity is changed only after validation passes. A rejected update leaves
                    // the tracked record as it was loaded.
                    Transfer(model, spectacleFrame, method);
                    break;
            }

            // The key passed on is 0 for a create. SaveChangesAsync uses that to choose between
            // "Item created" and a list of property changes.
            return await SaveChangesAsync(key, spectacleFrame, method).ConfigureAwait(false);
        }

        /// <summary> Transforms the given <paramref name="spectacleFrame"/> model for service submit. </summary>
        /// <param name="spectacleFrame"> The <see cref="SpecFrame"/> model to transform. </param>
        /// <returns> The transformed <see cref="SpectacleFrameModel"/> model. </returns>
        private static SpectacleFrameModel Transform(SpecFrame spectacleFrame) => new SpectacleFrameModel
        {
            ACCOUNT_DESCRIPTION = spectacleFrame.ACCOUNT_DESCRIPTION,
            BARCODE = spectacleFrame.BARCODE,
            BRAND_IDENTIFIER = spectacleFrame.BRAND_IDENTIFIER,
            CATEGORY_IDENTIFIER = spectacleFrame.CATEGORY_IDENTIFIER,
            COLOUR_CODE = spectacleFrame.COLOUR_CODE,
            COLOUR_DESCRIPTION = spectacleFrame.COLOUR_DESCRIPTION,
            CONSTRUCTION_IDENTIFIER = spectacleFrame.CONSTRUCTION_IDENTIFIER,
            DEPTH = spectacleFrame.DEPTH ?? 0,
            DESCRIPTION = spectacleFrame.DESCRIPTION,
            DIAG = spectacleFrame.DIAG ?? 0,
            GENDER_CODE = spectacleFrame.GENDER_CODE,
            HEALTH_FUND = spectacleFrame.HEALTH_FUND,
            INSTITUTION_IDENTIFIER = spectacleFrame.INSTITUTION_IDENTIFIER,
            IS_GST = spectacleFrame.IS_GST ?? false,
            MATERIAL_IDENTIFIER = spectacleFrame.MATERIAL_IDENTIFIER,
            MODEL = spectacleFrame.MODEL,
            NOTES = spectacleFrame.NOTES,
            NPO_MEMBER_DISCOUNT = spectacleFrame.NPO_MEMBER_DISCOUNT,
            SERIALNUMBER = spectacleFrame.SERIALNUMBER,
            SIZE = spectacleFrame.SIZE ?? 0,
            STATUS = spectacleFrame.STATUS,
            SUPPLIER_IDENTIFIER = spectacleFrame.SUPPLIER_IDENTIFIER,
            SUPPLIER_STOCK_CODE = spectacleFrame.SUPPLIER_STOCK_CODE,
            TEMPLE = spectacleFrame.TEMPLE ?? 0,
            WEB_ADDRESS = spectacleFrame.WEB_ADDRESS
        };

        /// <summary> Transfers the given <paramref name="model"/> to the <paramref name="spectacleFrame"/> record. </summary>
        /// <param name="model"> The <see cref="SpectacleFrameModel"/> model containing values. </param>
        /// <param name="spectacleFrame"> The <see cref="SPECFRAME"/> model transfer values onto. </param>
        /// <param name="method"> The <see cref="HttpMethodType"/> of the operation. </param>
        private void Transfer(SpectacleFrameModel model, SpecFrame spectacleFrame, HttpMethodType method)
        {
            // A create sets the fields that never change later. These are the add stamps, the
            // barcode, a zero bridge, catalog off and the stock type. It also clears the edit
            // stamps.
            if (method.Equals(HttpMethodType.POST))
            {
                spectacleFrame.DATE_ADDED = GetLanlazoAddEditDate();
                spectacleFrame.USER_ADDED = Username;
                spectacleFrame.USER_EDITED = null;
                spectacleFrame.DATE_EDITED = null;
                spectacleFrame.BARCODE = model.BARCODE;
                spectacleFrame.BRIDGE = 0.00;
                spectacleFrame.CATALOG = false;
                spectacleFrame.STOCK_TYPE = (int)StockType.SpectacleFrame;
            }
            else
            {
                // An update stamps only the edit user and date. The add fields and the barcode are
                // left as stored.
                spectacleFrame.DATE_EDITED = GetLanlazoAddEditDate();
                spectacleFrame.USER_EDITED = Username;
            }

            // The same item-level fields are copied for every method. For updates they are the
            // stored values from Transform with the delta applied, so untouched fields are written
            // back unchanged.
            spectacleFrame.ACCOUNT_DESCRIPTION = model.ACCOUNT_DESCRIPTION;
            spectacleFrame.BRAND_IDENTIFIER = model.BRAND_IDENTIFIER;
            spectacleFrame.CATEGORY_IDENTIFIER = model.CATEGORY_IDENTIFIER;
            spectacleFrame.COLOUR_CODE = model.COLOUR_CODE;
            spectacleFrame.COLOUR_DESCRIPTION = model.COLOUR_DESCRIPTION;
            spectacleFrame.CONSTRUCTION_IDENTIFIER = model.CONSTRUCTION_IDENTIFIER;
            spectacleFrame.DEPTH = model.DEPTH;
            spectacleFrame.DESCRIPTION = model.DESCRIPTION;
            spectacleFrame.DIAG = model.DIAG;
            spectacleFrame.GENDER_CODE = model.GENDER_CODE;
            spectacleFrame.HEALTH_FUND = model.HEALTH_FUND;
            spectacleFrame.INSTITUTION_IDENTIFIER = model.INSTITUTION_IDENTIFIER;
            spectacleFrame.IS_GST = model.IS_GST;
            spectacleFrame.MATERIAL_IDENTIFIER = model.MATERIAL_IDENTIFIER;
            spectacleFrame.MODEL = model.MODEL;
            spectacleFrame.NOTES = model.NOTES;
            spectacleFrame.NPO_MEMBER_DISCOUNT = model.NPO_MEMBER_DISCOUNT;
            spectacleFrame.SERIALNUMBER = model.SERIALNUMBER;
            spectacleFrame.SIZE = model.SIZE;
            spectacleFrame.STATUS = model.STATUS;
            spectacleFrame.SUPPLIER_IDENTIFIER = model.SUPPLIER_IDENTIFIER;
            spectacleFrame.SUPPLIER_STOCK_CODE = model.SUPPLIER_STOCK_CODE;
            spectacleFrame.TEMPLE = model.TEMPLE;
            spectacleFrame.WEB_ADDRESS = model.WEB_ADDRESS;

            // Each branch with no row for this record gets one. A create therefore always starts
            // with a row per branch before BRANCH_INFO is applied, and a branch added later gets
            // its row on the next edit.
            foreach (var branch in db.BRANCHes.ToList())
            {
                // Existing rows are matched by branch identifier. On an update the collection is
                // read from the loaded record, so only branches that have no row yet get a new
                // one.
                if (!spectacleFrame.SPECFRAME_BRANCH.Any(cb => cb.BRANCH_IDENTIFIER == branch.IDENTIFIER)) _ = spectacleFrame.SPECFRAME_BRANCH.Add(new SPECFRAME_BRANCH {
                    BRANCH_IDENTIFIER = branch.IDENTIFIER
                });
            }

            // Without BRANCH_INFO no branch prices, flags or quantities change. Only missing
            // branch rows are added, with their column defaults.
            if (model.BRANCH_INFO != null)
            {
                // A create, or an update without a branch identifier, applies the values to all
                // branch rows. Otherwise only the named branch's row is changed. First() finds
                // that row because validation confirmed the branch exists and the loop above
                // ensured a row for every branch.
                List<SPECFRAME_BRANCH> branchList = method.Equals(HttpMethodType.POST) || string.IsNullOrWhiteSpace(model.BRANCH_INFO.BRANCH_IDENTIFIER)
                    ? spectacleFrame.SPECFRAME_BRANCH.ToList()
                    : new List<SPECFRAME_BRANCH> { spectacleFrame.SPECFRAME_BRANCH.First(cb => cb.BRANCH_IDENTIFIER.Equals(model.BRANCH_INFO.BRANCH_IDENTIFIER)) };

                foreach (var branch in branchList)
                {
                    // The quantity before any change is captured here, with null treated as 0. It
                    // is compared later to decide whether an audit entry is needed. A new row on a
                    // create always starts at 0.
                    var preQuantity = branch.QOH ?? 0;

                    // Reorder level, reorder quantity, counted and on-loan values are set only
                    // when the item is created. Updates never touch them.
                    if (method.Equals(HttpMethodType.POST))
                    {
                        branch.DATE_ADDED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        branch.USER_ADDED = Username;
                        branch.REORDER_LEVEL = model.BRANCH_INFO.REORDER_LEVEL;
                        branch.REORDER_QUANTITY = model.BRANCH_INFO.REORDER_QUANTITY;
                        branch.COUNTED = false;
                        branch.ON_LOAN = 0;
                    }
                    else
                    {
                        // Branch dates here come from the local clock in millisecond format, while
                        // the item-level dates use GetLanlazoAddEditDate.
                        branch.DATE_EDITED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
                        branch.USER_EDITED = Username;
                    }

                    // PATCH overwrites only the prices and flags the request supplied. Every price
                    // is passed through FormatItemValue. Omitted values keep what the row already
                    // had.
                    if (method.Equals(HttpMethodType.PATCH))
                    {
                        if (model.BRANCH_INFO.COSTINC.HasValue) branch.COSTINC = FormatItemValue((decimal)model.BRANCH_INFO.COSTINC);
                        if (model.BRANCH_INFO.COSTEX.HasValue) branch.COSTEX = FormatItemValue((decimal)model.BRANCH_INFO.COSTEX);
                        if (model.BRANCH_INFO.SELLINC.HasValue) branch.SELLINC = FormatItemValue((decimal)model.BRANCH_INFO.SELLINC);
                        if (model.BRANCH_INFO.MEMBER_SELLINC.HasValue) branch.MEMBER_SELLINC = FormatItemValue((decimal)model.BRANCH_INFO.MEMBER_SELLINC);
                        if (model.BRANCH_INFO.LISTPRICEEX.HasValue) branch.LISTPRICEEX = FormatItemValue((decimal)model.BRANCH_INFO.LISTPRICEEX);
                        if (model.BRANCH_INFO.RRPINC.HasValue) branch.RRPINC = FormatItemValue((decimal)model.BRANCH_INFO.RRPINC);
                        if (model.BRANCH_INFO.CONSIGNMENT.HasValue) branch.CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT;
                        if (model.BRANCH_INFO.DISPLAY.HasValue) branch.DISPLAY = model.BRANCH_INFO.DISPLAY;
                        if (model.BRANCH_INFO.INVENTORY.HasValue) branch.INVENTORY = model.BRANCH_INFO.INVENTORY;
                        if (model.BRANCH_INFO.FAVOURITE.HasValue) branch.FAVOURITE = model.BRANCH_INFO.FAVOURITE;
                        // Quantity is kept only for inventory items. With INVENTORY true and no
                        // QOH sent, a previous 5 stays 5. If INVENTORY is false, QOH becomes 0
                        // whatever was sent.
                        branch.QOH = (branch.INVENTORY ?? false) ? model.BRANCH_INFO.QOH ?? preQuantity : 0;
                    }
                    else
                    {
                        // POST and PUT replace every branch value. Anything missing from
                        // BRANCH_INFO becomes 0 or false, so a PUT that omits SELLINC stores a
                        // sell price of 0.
                        branch.COSTINC = FormatItemValue(model.BRANCH_INFO.COSTINC ?? 0);
                        branch.COSTEX = FormatItemValue(model.BRANCH_INFO.COSTEX ?? 0);
                        branch.SELLINC = FormatItemValue(model.BRANCH_INFO.SELLINC ?? 0);
                        branch.MEMBER_SELLINC = FormatItemValue(model.BRANCH_INFO.MEMBER_SELLINC ?? 0);
                        branch.LISTPRICEEX = FormatItemValue(model.BRANCH_INFO.LISTPRICEEX ?? 0);
                        branch.RRPINC = FormatItemValue(model.BRANCH_INFO.RRPINC ?? 0);
                        branch.CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT ?? false;
                        branch.DISPLAY = model.BRANCH_INFO.DISPLAY ?? false;
                        branch.INVENTORY = model.BRANCH_INFO.INVENTORY ?? false;
                        branch.FAVOURITE = model.BRANCH_INFO.FAVOURITE ?? false;
                        // Here a missing QOH means 0 rather than the previous quantity. For
                        // example, a PUT with INVENTORY true and no QOH drops 5 to 0.
                        branch.QOH = (branch.INVENTORY ?? false) ? model.BRANCH_INFO.QOH ?? 0 : 0;
                    }

                    // An audit entry is written only when the quantity changed and the item counts
                    // as inventory. The request's INVENTORY flag is used, else the row's flag.
                    // Turning INVENTORY off drops QOH from 5 to 0, but the request's false flag
                    // suppresses the entry.
                    if (branch.QOH != preQuantity && (model.BRANCH_INFO.INVENTORY ?? branch.INVENTORY ?? false))
                    {
                        // The entry is added to the same context, so it is saved with the frame in
                        // SaveChangesAsync's transaction. The figures come from the request: a
                        // previous 5 and a QOH of 8 give QTY 3, PRE_QOH 5 and POST_QOH 8.
                        _ = db.QOH_AUDIT.Add(new QOH_AUDIT
                        {
                            DATE_ADDED = GetLanlazoAddEditDate(),
                            USER_ADDED = Username,
                            BRANCH_IDENTIFIER = branch.BRANCH_IDENTIFIER,
                            TYPE = (long)QOHAuditStockTransactionTypes.Manual,
                            QTY = (model.BRANCH_INFO.QOH ?? 0) - preQuantity,
                            PRE_QOH = preQuantity,
                            POST_QOH = model.BRANCH_INFO.QOH ?? 0,
                            DISPLAY = model.BRANCH_INFO.DISPLAY ?? false,
                            CONSIGNMENT = model.BRANCH_INFO.CONSIGNMENT ?? false,
                            BARCODE = spectacleFrame.BARCODE,
                            SUPPLIER_STOCK_CODE = spectacleFrame.SUPPLIER_STOCK_CODE,
                            INVENTORY_DESCRIPTION = spectacleFrame.DESCRIPTION,
                            INVENTORY_TYPE = (int)StockType.SpectacleFrame,
                            SUPPLIER_IDENTIFIER = spectacleFrame.SUPPLIER_IDENTIFIER
                        });
                    }
                }
            }
        }

        /// <summary> Checks if the record identifier <paramref name="key"/> exists. </summary>
        /// <param name="key"> The identity. </param>
        /// <returns> <see langword="true"/> if the record exists; otherwise <see langword="false"/>. </returns>
        private bool SpecFrameExists(long key) => db.SPECFRAMEs.Any(e => e.ID == key);

        /// <summary> Saves the <paramref name="record"/> with the required action.  </summary>
        /// <param name="key"> The identity. </param>
        /// <param name="record"> The <see cref="SolneLia.Models.SPECFRAME"/> record to save. </param>
        /// <param name="method"> The <see cref="HttpMethodType"/> of the operation. </param>
        /// <returns> The <see cref="IHttpActionResult"/> for this <see langword="async"/> operation. </returns>
        private async Task<IHttpActionResult> SaveChangesAsync(long key, SPECFRAME record, HttpMethodType method)
        {

            // This collects the descriptions that become the Changes of the stock transaction
            // written after the first save.
            List<TransactionDescription> transactionDescriptions = new List<TransactionDescription>();

            // Both saves run in one transaction. The frame, its branch rows, the audit entries and
            // the stock transaction are either committed together or rolled back together.
            using (var dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // A key of 0 comes only from Post, so it marks a creation. It gets a single
                    // description instead of per-property changes.
                    if (key.Equals(0))
                   {
                        transactionDescriptions.Add(new TransactionDescription { Description = "Item created" });
                    }
                    else
                    {
                        // The changes are gathered before the first save. After a save, Entity
                        // Framework treats tracked values as unchanged.
                        foreach (var change in GetPropertyChanges())
                        {
                            // Each raw change becomes a labelled one. Its branch identifier and
                            // QOH are carried over so the history can show which branch changed.
                            var applicationChange = GetPropertyApplicationNames(change);
                            transactionDescriptions.Add(new TransactionDescription
                            {
                                Description = TransactionAction.Updated(Tuple.Create(applicationChange.ItemName, applicationChange.OriginalValue, applicationChange.CurrentValue)),
                                BranchIdentifier = applicationChange.BranchIdentifier,
                                QOH = applicationChange.QOH
                            });
                        }
                    }

                    // The first save gives a new record its ID, which StockId below needs. For an
                    // update, the ID is the existing one.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // The stock transaction is marked Added when key is 0, otherwise Modified. It
                    // takes the collected descriptions with duplicates removed by Distinct.
                    AddStockTransactions(new List<StockItemTransaction> { new StockItemTransaction
                    {
                        UserAdded = Username,
                        TransactionType = key.Equals(0) ? TransactionType.Added : TransactionType.Modified,
                        StockType = StockType.SpectacleFrame,
                        StockId = record.ID,
                        Barcode = record.BARCODE,
                        Changes = transactionDescriptions.Distinct().ToList()
                    } });

                    // This second save persists what AddStockTransactions added before the
                    // commit.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // Commit happens only after both saves succeed. Any exception before it
                    // reaches one of the handlers below.
                    dbTransaction.Commit();
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // If a concurrency failure happens because the record no longer exists, the
                    // method returns 404. Leaving the using block disposes the uncommitted
                    // transaction. Any other concurrency failure is recorded in error.
                    if (!SpecFrameExists(key)) return NotFound();
                    else error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
                catch (DbEntityValidationException ex)
                {
                    // Entity validation failures are turned into error through their own helper.
                    // The work is then rolled back.
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                    dbTransaction.Rollback();
                }
                catch (Exception ex)
                {
                    // Any other exception is recorded through the same helper as a save failure
                    // and rolled back. It is not rethrown.
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
            }

            // Success and each caught failure other than the 404 all end here. In the failure
            // cases error has just been set. The record's ID and the method are passed to build
            // the response.
            return GetActionResult(record.ID, method);
        }

        /// <summary>
        /// This turns a raw column-level change into the label and value shown in the change
        /// history. Gender and status codes become their names, and money values gain a '$' prefix
        /// after FormatDecimalString. Names without a case pass through unchanged. The branch
        /// identifier and QOH are copied unchanged.
        /// </summary>
        private static PropertyChange GetPropertyApplicationNames(PropertyChange propertyChange)
        {
            // Every branch of the switch, including default, assigns the label, so this empty
            // value is never returned.
            var propertyName = string.Empty;
            // Values are copied into locals so the input PropertyChange is never modified. A new
            // instance is returned instead.
            var originalValue = propertyChange.OriginalValue;
            var currentValue = propertyChange.CurrentValue;

            switch (propertyChange.ItemName)
            {
                case nameof(SpecFrame.ACCOUNT_DESCRIPTION): propertyName = "Invoice Description"; break;
                case nameof(SpecFrame.BRAND_IDENTIFIER): propertyName = "Brand"; break;
                case nameof(SpecFrame.CATEGORY_IDENTIFIER): propertyName = "Category"; break;
                case nameof(SpecFrame.COLOUR_CODE): propertyName = "Colour"; break;
                case nameof(SpecFrame.COLOUR_DESCRIPTION): propertyName = "Colour Description"; break;
                case nameof(SpecFrame.CONSTRUCTION_IDENTIFIER): propertyName = "Construction"; break;
                case nameof(SpecFrame.DEPTH): propertyName = "Depth"; break;
                case nameof(SpecFrame.DESCRIPTION): propertyName = "Description"; break;
                case nameof(SpecFrame.DIAG): propertyName = "Diag"; break;

                // Both gender values are looked up separately. If a code has no match, the raw
                // code is kept, so an unknown code still appears in the history as itself.
                case nameof(SpecFrame.GENDER_CODE):
                    using (var sb = new StaticReferenceCodeController())
                    {
                        propertyName = "Gender";
                        originalValue = sb.GetStockItemGender(originalValue).FirstOrDefault()?.NAME ?? originalValue;
                        currentValue = sb.GetStockItemGender(currentValue).FirstOrDefault()?.NAME ?? currentValue;
                    }
                    break;

                case nameof(SpecFrame.HEALTH_FUND): propertyName = "Health Fund Number"; break;
                case nameof(SpecFrame.INSTITUTION_IDENTIFIER): propertyName = "Default Institution"; break;
                case nameof(SpecFrame.IS_GST): propertyName = "Taxable"; break;
                case nameof(SpecFrame.MATERIAL_IDENTIFIER): propertyName = "Material"; break;
                case nameof(SpecFrame.MODEL): propertyName = "Model"; break;
                case nameof(SpecFrame.NOTES): propertyName = "Notes"; break;
                case nameof(SpecFrame.NPO_MEMBER_DISCOUNT): propertyName = "Member Discount"; break;
                case nameof(SpecFrame.SERIALNUMBER): propertyName = "Serial Number"; break;
                case nameof(SpecFrame.SIZE): propertyName = "Size"; break;

                // Status values are converted the same way as gender: the first match's NAME, or
                // the raw code when nothing matches.
                case nameof(SpecFrame.STATUS):
                    using (var sb = new StaticReferenceCodeController())
                    {
                        propertyName = "Status";
                        originalValue = sb.GetStockItemStatuses(originalValue).FirstOrDefault()?.NAME ?? originalValue;
                        currentValue = sb.GetStockItemStatuses(currentValue).FirstOrDefault()?.NAME ?? currentValue;
                    }
                    break;

                case nameof(SpecFrame.SUPPLIER_IDENTIFIER): propertyName = "Supplier"; break;
                case nameof(SpecFrame.SUPPLIER_STOCK_CODE): propertyName = "Supplier Stock Code"; break;
                case nameof(SpecFrame.TEMPLE): propertyName = "Temple"; break;
                case nameof(SpecFrame.WEB_ADDRESS): propertyName = "Web Address"; break;
                // A change named "QOH" keeps its name as the label. Its values are not formatted.
                case "QOH": propertyName = "QOH"; break;

                // Blank values are left blank. This avoids a lone '$' when a price goes from empty
                // to set or the other way round. The same rule applies to all six price fields.
                case nameof(Models.SPECFRAME_BRANCH.COSTINC):
                    propertyName = "Cost (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = '$' + Formats.FormatDecimalString(originalValue);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = '$' + Formats.FormatDecimalString(currentValue);
                    break;
                case nameof(Models.SPECFRAME_BRANCH.COSTEX):
                    propertyName = "Cost (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = '$' + Formats.FormatDecimalString(originalValue);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = '$' + Formats.FormatDecimalString(currentValue);
                    break;
                case nameof(Models.SPECFRAME_BRANCH.SELLINC):
                    propertyName = "Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = '$' + Formats.FormatDecimalString(originalValue);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = '$' + Formats.FormatDecimalString(currentValue);
                    break;
                case nameof(Models.SPECFRAME_BRANCH.MEMBER_SELLINC):
                    propertyName = "Member Sell (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = '$' + Formats.FormatDecimalString(originalValue);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = '$' + Formats.FormatDecimalString(currentValue);
                    break;
                case nameof(Models.SPECFRAME_BRANCH.LISTPRICEEX):
                    propertyName = "List Price (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = '$' + Formats.FormatDecimalString(originalValue);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = '$' + Formats.FormatDecimalString(currentValue);
                    break;
                case nameof(Models.SPECFRAME_BRANCH.RRPINC):
                    propertyName = "RRP (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(originalValue)) originalValue = '$' + Formats.FormatDecimalString(originalValue);
                    if (!string.IsNullOrWhiteSpace(currentValue)) currentValue = '$' + Formats.FormatDecimalString(currentValue);
                    break;

                // Boolean branch flags get readable labels only. Their values appear as the change
                // supplies them.
                case nameof(Models.SPECFRAME_BRANCH.CONSIGNMENT): propertyName = "Consignment"; break;
                case nameof(Models.SPECFRAME_BRANCH.DISPLAY): propertyName = "Display Item"; break;
                case nameof(Models.SPECFRAME_BRANCH.INVENTORY): propertyName = "Inventory Item"; break;
                case nameof(Models.SPECFRAME_BRANCH.FAVOURITE): propertyName = "Favourite"; break;
                // Any name without a case, such as a column not listed here, is shown as its raw
                // column name with unformatted values.
                default: propertyName = propertyChange.ItemName; break;
            }

            // The returned change carries the display label and the converted values.
            // BranchIdentifier and QOH pass through from the input unchanged.
            return new PropertyChange
            {
                ItemName = propertyName,
                OriginalValue = originalValue,
                CurrentValue = currentValue,
                BranchIdentifier = propertyChange.BranchIdentifier,
                QOH = propertyChange.QOH
            };
        }
    }
}
