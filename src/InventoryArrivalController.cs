/*
 * Records a stock arrival from a supplier. It checks the request, builds a STOCK_ARRIVAL header
 * with one line per item, and updates each item's branch record (costs, list price, quantity on
 * hand, consignment and display flags), keeping an audit trail as it goes. Post calls
 * ModelIsValidAsync first, because that method fills the Items list that TransferItems later
 * walks. Inside one database transaction the header is saved first. TransferItems then adds lines,
 * branch edits, QOH_AUDIT rows and StockItemTransaction entries, which go to AddStockTransactions
 * and are saved by a second save. Any exception rolls back both saves.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Common.ReferenceData;
using Common.Utils;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    /// <summary>
    /// The two properties below hold state for one Post call. They are filled during validation and
    /// item transfer, then read later in the same call, so the methods must run in the order Post
    /// uses.
    /// </summary>
    public class InventoryArrivalController : StockItemBaseODataController
    {
        /// <summary>
        /// Filled by ModelIsValidAsync with resolved stock items whose quantity, comment, list
        /// price and discount have been overwritten from the request. TransferItems reads it, so it
        /// is only meaningful after validation has succeeded.
        /// </summary>
        private List<StockItem> Items { get; set; }
        /// <summary>
        /// Collects one audit entry for each item that has a branch record. It starts empty, so
        /// AddStockTransactions gets an empty list when no item qualifies, for example an arrival
        /// that has only OTHERITEM_DETAILS.
        /// </summary>
        private List<StockItemTransaction> Transactions { get; set; } = new List<StockItemTransaction>();

        // POST Odata/InventoryArrival
        public async Task<IHttpActionResult> Post(InventoryArrivalModel model)
        {
            // Authorisation runs before any validation or database work.
            AuthenticateUser(ApiResource.InventoryArrivals, HttpMethodType.POST);

            // On failure the validation helpers have already set error, which supplies the code
            // and message for the thrown OData error. Nothing has been written to the database at
            // this point.
            if (!await ModelIsValidAsync(model).ConfigureAwait(false))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // Created outside the transaction so its ID is still readable by the final return even
            // when the try block fails.
            STOCK_ARRIVAL inventoryArrival = new STOCK_ARRIVAL();

            // Both SaveChangesAsync calls share this transaction. The header, lines, branch edits,
            // QOH audits and stock transactions either all commit or none do.
            using (var dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // Transfer copies the header fields and zeroes the totals that TransferItems
                    // then adds to.
                    await Transfer(model, inventoryArrival).ConfigureAwait(false);
                    db.STOCK_ARRIVAL.Add(inventoryArrival);
                    // The header is saved before the items so that inventoryArrival.ID is
                    // populated. TransferItems copies that ID into each StockItemTransaction's
                    // LocationId, so swapping this save with TransferItems would record the wrong
                    // location.
                    await db.SaveChangesAsync().ConfigureAwait(false);
                    // Adds lines to the header, edits branch records and queues QOH_AUDIT rows in
                    // the context, and fills Transactions. All of it is written by the save two
                    // steps below.
                    await TransferItems(model, inventoryArrival).ConfigureAwait(false);
                    // The entries built by TransferItems are handed over here, so the stock
                    // transactions fall inside the same database transaction as the second save.
                    AddStockTransactions(Transactions);
                    await db.SaveChangesAsync().ConfigureAwait(false);
                    // Commit happens only after both saves succeed. Any earlier throw jumps to a
                    // catch block with nothing committed.
                    dbTransaction.Commit();
                }
                catch (DbEntityValidationException e)
                {
                    // Entity validation failures from either save are turned into error. The
                    // exception is not rethrown.
                    error = ErrorGeneratorLocal.AppendDbValidationException(e);
                    dbTransaction.Rollback();
                }
                catch (Exception e)
                {
                    // Any other failure ends here, including an InvalidCastException from a branch
                    // cast in TransferItems. It is recorded in error and rolled back, not
                    // rethrown.
                    error = ErrorGeneratorLocal.AppendDbSaveException(e);
                    dbTransaction.Rollback();
                }
            }

            // This return is reached both on success and after a rollback. The outcome is carried
            // by error and by inventoryArrival.ID.
            return GetActionResult(inventoryArrival.ID, HttpMethodType.POST);
        }

        /// <summary>
        /// Checks the request in a fixed order and stops at the first failure, leaving the reason
        /// in error through the helper methods. It also has a side effect: it resolves each
        /// requested item into a StockItem, applies the request's quantity, comment, list price and
        /// discount to it, and stores the result in Items for TransferItems.
        /// </summary>
        private async Task<bool> ModelIsValidAsync(InventoryArrivalModel model)
        {
            // A request that fails the base checks stops here, before any database query runs.
            if (RequestIsInvalid(model))
                return false;

            // Invoice number and branch are required. A missing value sets error through
            // ValueIsMissing and ends validation.
            if (ValueIsMissing("INVOICE_NUMBER", model.INVOICE_NUMBER))
                return false;

            if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER))
                return false;

            // Branch and supplier lookups are synchronous Any queries, and the identifier must
            // match an existing row exactly as given.
            if (ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(p => p.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))))
                return false;

            // Supplier must be given and must exist. Its identifier is later copied to the header
            // and to every QOH_AUDIT row.
            if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER))
                return false;

            // Same existence check as the branch, applied to the supplier table.
            if (ValueIsNotFound("SUPPLIER_IDENTIFIER", db.SUPPLIERs.Any(s => s.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER))))
                return false;

            // A purchase order is optional. When an ID is given, FindAsync looks it up by key and
            // it must exist. The error names PURCH_ORDER_NUM, the header field where the ID is
            // later stored as text.
            if (model.PURCH_ORDER_ID.HasValue && ValueIsNotFound("PURCH_ORDER_NUM", await db.PURCHASE_ORDER.FindAsync(model.PURCH_ORDER_ID.Value).ConfigureAwait(false) != null))
                return false;

            // ARRIVAL_TYPE is checked through its string form here, then against the reference
            // list below.
            if (ValueIsMissing("ARRIVAL_TYPE", model.ARRIVAL_TYPE.ToString()))
                return false;

            // One reference controller serves the arrival type check and every item's stock type
            // check. It is disposed when validation ends, including on an early return.
            using (var src = new StaticReferenceIdController())
            {
                // Because this check confirms that GetArrivalTypes returns a match, the First()
                // call in TransferItems that names the arrival type always has an entry to read.
                if (ValueIsNotFound("ARRIVAL_TYPE", src.GetArrivalTypes(model.ARRIVAL_TYPE).Any()))
                    return false;

                // A request with no items is accepted only when OTHERITEM_DETAILS is filled in.
                // For example, ITEMS empty with OTHERITEM_DETAILS "courier" passes, while both
                // empty fails with code 815.
                if ((model.ITEMS == null || !model.ITEMS.Any()) && string.IsNullOrEmpty(model.OTHERITEM_DETAILS))
                {
                    error = new ErrorMessageLocal { Code = "815", Message = "At least one ITEM needs to be included in the Inventory Arrival!" };
                    return false;
                }

                // Created only once the header checks pass. After any successful validation it is
                // non-null, and it stays empty in the no-item case, which TransferItems handles by
                // skipping its loop.
                Items = new List<StockItem>();

                // Each entry is checked in turn, and the first bad entry fails the whole request
                // with no partial list kept for use.
                if (model.ITEMS != null && model.ITEMS.Any())
                {
                    foreach (var iai in model.ITEMS)
                    {
                        // Stock type must be present and known to the reference data, because it
                        // is needed to look up the item.
                        if (ValueIsMissing("ITEMS.STOCK_TYPE_ID", iai.STOCK_TYPE_ID) ||
                            ValueIsNotFound("ITEMS.STOCK_TYPE_ID", iai.STOCK_TYPE_ID, src.GetStockTypes(iai.STOCK_TYPE_ID).Any()))
                            return false;

                        // The item ID is checked after the stock type, since both are needed to
                        // find the item.
                        if (ValueIsMissing("ITEMS.ID", iai.ID))
                            return false;

                        // GetStockItem resolves the item by ID and stock type for the request's
                        // branch. A null result means no such item and fails the next check.
                        StockItem stockItem = GetStockItem(iai.ID, iai.STOCK_TYPE_ID, null, model.BRANCH_IDENTIFIER);

                        if (ValueIsNotFound("ITEMS.ID", iai.ID, stockItem != null))
                            return false;

                        // Quantity is required and must be positive. Zero or negative quantities
                        // are rejected, so every stored line adds stock rather than removing it.
                        if (ValueIsMissing("ITEMS.QTY", iai.QTY))
                            return false;

                        if (ValueIsNotAllowed("ITEMS.QTY", iai.QTY, iai.QTY > 0))
                            return false;

                        // A list price is optional, but when given it may not be negative. Zero is
                        // allowed.
                        if (iai.LIST_PRICEEX != null && ValueIsNotAllowed("ITEMS.LIST_PRICEEX", iai.LIST_PRICEEX, iai.LIST_PRICEEX >= 0))
                            return false;

                        // A discount percent, when given, may not be negative. No upper bound is
                        // checked here.
                        if (iai.DISCOUNT_PERCENT.HasValue && ValueIsNotAllowed("ITEMS.DISCOUNT_PERCENT", iai.DISCOUNT_PERCENT, iai.DISCOUNT_PERCENT >= 0))
                            return false;

                        // From here the resolved StockItem is overwritten with request values.
                        // TransferItems reads these values, not the values stored on the item.
                        stockItem.ItemComment = iai.ITEM_COMMENT;
                        stockItem.Qty = iai.QTY.Value;
                        // A missing list price keeps the price already held on the stock item.
                        stockItem.ListPriceEx = iai.LIST_PRICEEX ?? stockItem.ListPriceEx;
                        // A missing discount becomes 0. Math.Round on a decimal uses banker's
                        // rounding by default, so 12.345 becomes 12.34 and 12.355 becomes 12.36.
                        stockItem.DiscountPercent = Math.Round(iai.DISCOUNT_PERCENT.GetValueOrDefault(), 2);

                        // Items keeps request order, which is the order in which TransferItems
                        // creates lines, audit rows and transaction entries.
                        Items.Add(stockItem);
                    }
                }
            }

            // Reaching here means every item passed, and Items holds one updated StockItem per
            // request entry.
            return true;
        }

        /// <summary>
        /// Fills the header from the request and sets fixed starting values. It only sets
        /// properties; Post adds the entity to the context and saves it.
        /// </summary>
        private async Task Transfer(InventoryArrivalModel inventoryArrivalModel, STOCK_ARRIVAL inventoryArrival)
        {
            // DATE_ADDED and USER_ADDED are reused by TransferItems for every line and for the
            // edit stamp on changed branch records, so all rows written by one arrival carry the
            // same stamp.
            inventoryArrival.DATE_ADDED = GetLanlazoAddEditDate();
            inventoryArrival.USER_ADDED = Username;
            inventoryArrival.USER_EDITED = null;
            inventoryArrival.DATE_EDITED = null;
            // Missing dates default to today. .Date drops any time part, so a value of 2:30 pm is
            // stored as midnight of the same day.
            inventoryArrival.ARRIVAL_DATE = (inventoryArrivalModel.ARRIVAL_DATE ?? DateTime.Today).Date;
            inventoryArrival.ARRIVAL_TYPE = inventoryArrivalModel.ARRIVAL_TYPE;
            inventoryArrival.BRANCH_IDENTIFIER = inventoryArrivalModel.BRANCH_IDENTIFIER;
            inventoryArrival.COMMENTS = inventoryArrivalModel.COMMENTS;
            // Freight counts as taxable unless the request says otherwise, whereas
            // OTHERITEM_IS_GST below defaults to false.
            inventoryArrival.FREIGHT_IS_GST = inventoryArrivalModel.FREIGHT_IS_GST.GetValueOrDefault(true);
            // Missing freight becomes 0.
            inventoryArrival.FREIGHT_EXGST = inventoryArrivalModel.FREIGHT_EXGST.GetValueOrDefault().FormatDecimal(2);
            // FREIGHT_INCGST is the ex-tax freight plus CalculateTaxAmountWithRate of it when
            // taxable, otherwise just the ex-tax amount. For example, FREIGHT_EXGST 20 with
            // FREIGHT_IS_GST false gives 20. The difference INCGST minus EXGST is what
            // TransferItems later adds to TOTAL_GST.
            inventoryArrival.FREIGHT_INCGST = (inventoryArrival.FREIGHT_EXGST.Value + (inventoryArrival.FREIGHT_IS_GST.Value ? await CalculateTaxAmountWithRate(inventoryArrival.FREIGHT_EXGST.Value).ConfigureAwait(false) : 0)).FormatDecimal(2);
            inventoryArrival.FROM_PURCH_ORDER = inventoryArrivalModel.FROM_PURCH_ORDER.GetValueOrDefault();
            inventoryArrival.INVOICE_DATE = (inventoryArrivalModel.INVOICE_DATE ?? DateTime.Today).Date;
            inventoryArrival.INVOICE_NUMBER = inventoryArrivalModel.INVOICE_NUMBER;
            // A missing other-item amount becomes 0, so OTHERITEM_AMOUNTINC also comes out as 0
            // whatever the tax flag.
            inventoryArrival.OTHERITEM_AMOUNTEX = inventoryArrivalModel.OTHERITEM_AMOUNTEX.GetValueOrDefault().FormatDecimal(2);
            inventoryArrival.OTHERITEM_IS_GST = inventoryArrivalModel.OTHERITEM_IS_GST.GetValueOrDefault();
            // Same rule as freight: the tax amount is added only when OTHERITEM_IS_GST is true.
            // Here a missing flag means no tax.
            inventoryArrival.OTHERITEM_AMOUNTINC = (inventoryArrival.OTHERITEM_AMOUNTEX.Value + (inventoryArrival.OTHERITEM_IS_GST.Value ? await CalculateTaxAmountWithRate(inventoryArrival.OTHERITEM_AMOUNTEX.Value).ConfigureAwait(false) : 0)).FormatDecimal(2);
            inventoryArrival.OTHERITEM_DETAILS = inventoryArrivalModel.OTHERITEM_DETAILS;
            // A new arrival starts with nothing paid.
            inventoryArrival.PAID = 0m.FormatDecimal(2);
            // The purchase order ID is stored as its text form, and is null when no order was
            // given.
            inventoryArrival.PURCH_ORDER_NUM = inventoryArrivalModel.PURCH_ORDER_ID?.ToString();
            inventoryArrival.REFERENCE = inventoryArrivalModel.REFERENCE;
            inventoryArrival.SUPPLIER_IDENTIFIER = inventoryArrivalModel.SUPPLIER_IDENTIFIER;
            // Export and equipment flags all start false for a new arrival.
            inventoryArrival.EXPORTED = false;
            inventoryArrival.EXPORTED_C = false;
            inventoryArrival.EXPORTED_D = false;
            inventoryArrival.FROM_JOB = false;
            inventoryArrival.EQ_COMPLETED = false;
            inventoryArrival.EQ_HOLD = false;
            inventoryArrival.EQ_HOLD_OVRR = false;
            inventoryArrival.EQ_STAFF_JOB = false;
            // Totals start at 0 rather than null because TransferItems adds to them with +=, and
            // adding to a null nullable value would leave it null.
            inventoryArrival.DISCOUNT = 0;
            inventoryArrival.TOTAL_GST = 0;
            inventoryArrival.SUB_TOTAL = 0;
            inventoryArrival.TOTAL = 0;
        }

        /// <summary>
        /// Walks Items in order. For each item it adds a STOCK_ARRIVAL_ITEMS line to the header and
        /// adds the amounts to the header totals. When the item has a branch record, it also
        /// applies cost, list price, quantity and flag changes to that record and logs each change
        /// in a StockItemTransaction. After the loop it folds freight and other-item amounts into
        /// the totals. Nothing is saved here; Post's second SaveChangesAsync writes every tracked
        /// change.
        /// </summary>
        private async Task TransferItems(InventoryArrivalModel inventoryArrivalModel, STOCK_ARRIVAL inventoryArrival)
        {
            foreach (var stockItem in Items)
            {
                #region Calculations
                // Line amounts use the whole quantity. For example, ListPriceEx 12.50 and Qty 4
                // give listPriceEx 50, DiscountPercent 10 gives discount 5, and GST is computed on
                // the net 45.
                var listPriceEx = stockItem.ListPriceEx * stockItem.Qty;
                var discount = listPriceEx * (stockItem.DiscountPercent / 100);
                // Tax is calculated only for taxable items; non-taxable lines contribute 0 GST.
                var gstExtended = stockItem.IsTaxable ? await CalculateTaxAmountWithRate(listPriceEx - discount).ConfigureAwait(false) : 0;
                #endregion

                #region Audit Details
                // The line is added through the header's navigation collection, so it is inserted
                // with the header's key on the next save. On a consignment note the line keeps its
                // quantity and discount, but GST and EXTENDEDEX are 0. COSTEX and COSTINC on the
                // line are always 0; the cost goes to the branch record instead. DISPLAY_STOCK is
                // true for frames and sunglasses on a display invoice, or when the item is already
                // display stock.
                inventoryArrival.STOCK_ARRIVAL_ITEMS.Add(new STOCK_ARRIVAL_ITEMS
                {
                    BARCODE = stockItem.Barcode,
                    DATE_ADDED = inventoryArrival.DATE_ADDED,
                    USER_ADDED = inventoryArrival.USER_ADDED,
                    DESCRIPTION = stockItem.Description,
                    DISCOUNT_PERCENT = stockItem.DiscountPercent,
                    DISCOUNT_DOLLAR_EX = discount.FormatDecimal(2),
                    DISCOUNT_DOLLAR_INC = 0,
                    GST = inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.ConsignmentNote ? 0 : gstExtended,
                    IS_GST = stockItem.IsTaxable,
                    DISPLAY_STOCK = (inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.DisplayInvoice && (stockItem.StockType == StockType.SpectacleFrame || stockItem.StockType == StockType.Sunglass)) || stockItem.IsDisplay,
                    ITEM_COMMENT = stockItem.ItemComment,
                    LIST_PRICEEX = FormatItemValue(stockItem.ListPriceEx),
                    EXTENDEDEX = inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.ConsignmentNote ? 0 : (listPriceEx - discount).FormatDecimal(2),
                    QTY = stockItem.Qty,
                    SELL_PRICEINC = stockItem.SellPriceInc,
                    STOCK_TYPE = (int)stockItem.StockType,
                    STOCK_ID = stockItem.StockId,
                    SUPPLIER_STOCK_CODE = stockItem.SupplierStockCode,
                    COSTEX = 0,
                    COSTINC = 0,
                    BARCODE_QUEUE = false,
                    EXPORTED = false
                });

                // Discount is added for every arrival type, but GST and sub-total only for types
                // other than consignment note. A consignment note therefore ends with TOTAL_GST,
                // SUB_TOTAL and TOTAL at 0 while DISCOUNT can be non-zero. SUB_TOTAL takes the
                // gross listPriceEx, and the discount is subtracted once in the final total.
                inventoryArrival.DISCOUNT += discount;
                if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote)
                {
                    inventoryArrival.TOTAL_GST += gstExtended;
                    inventoryArrival.SUB_TOTAL += listPriceEx;
                }
                #endregion

                // Items without a branch record still get an arrival line, but no branch changes
                // and no StockItemTransaction.
                if (stockItem.ItemBranch != null)
                {
                    #region Calculations
                    // Branch costs are per unit, unlike the line amounts above. If FormatItemValue
                    // returns 12.50 and DiscountPercent is 10, costWithDiscount is 11.25.
                    // costexGst holds the tax amount from CalculateTaxAmountWithRate (0 for
                    // non-taxable items), so costincGst is the discounted unit cost plus that tax.
                    var cost = FormatItemValue(stockItem.ListPriceEx);
                    var costWithDiscount = cost - (cost * (stockItem.DiscountPercent / 100));
                    var costexGst = stockItem.IsTaxable ? await CalculateTaxAmountWithRate(costWithDiscount).ConfigureAwait(false) : 0;
                    var costincGst = costWithDiscount + costexGst;
                    #endregion

                    // postQoh stays null unless this arrival changes QOH, and it ends up on the
                    // summary entry added after the switch. branchHasUpdate decides whether the
                    // branch record gets an edit stamp.
                    long? postQoh = null;
                    var branchHasUpdate = false;
                    // One entry per item collects every field change plus a closing summary line.
                    // LocationId relies on the header ID set by the first save in Post.
                    var transaction = new StockItemTransaction
                    {
                        UserAdded = inventoryArrival.USER_ADDED,
                        StockId = stockItem.StockId,
                        StockType = stockItem.StockType,
                        TransactionType = TransactionType.Modified,
                        Barcode = stockItem.Barcode,
                        Changes = new List<TransactionDescription>(),
                        Location = "Inventory Arrival",
                        LocationId = inventoryArrival.ID
                    };

                    // Each case casts ItemBranch to the branch entity for that stock type. A
                    // mismatched type throws InvalidCastException, which Post catches and rolls
                    // back. A stock type with no case here still gets the summary entry below, but
                    // no branch changes.
                    switch (stockItem.StockType)
                    {
                        // Contact lenses: costs and list price are updated except on consignment
                        // notes, and QOH grows when the branch tracks inventory. The consignment
                        // flag is never changed for this type, and its QOH audit records DISPLAY
                        // and CONSIGNMENT as false.
                        case StockType.ContactLens:
                            var contactLensBranch = (CONTACTLENSES_BRANCH)stockItem.ItemBranch;
                            // Consignment notes leave branch prices alone. Each field is compared
                            // first so only real differences are logged. A null stored value
                            // counts as different and is logged with a null old value.
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (contactLensBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", contactLensBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    contactLensBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (contactLensBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", contactLensBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    contactLensBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }

                                // LISTPRICEEX on the branch becomes this arrival's undiscounted
                                // per-unit price.
                                if (contactLensBranch.LISTPRICEEX != cost)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("LISTPRICEEX", contactLensBranch.LISTPRICEEX?.ToString(), $"{cost}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    contactLensBranch.LISTPRICEEX = cost;
                                    branchHasUpdate = true;
                                }
                            }
                            
                            // Stock on hand grows only for arrival types other than consignment
                            // invoice and display invoice, and only when INVENTORY is true; a null
                            // INVENTORY counts as false. For example, QOH null and Qty 3 give
                            // PRE_QOH 0 and POST_QOH 3.
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentInvoice && inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.DisplayInvoice && contactLensBranch.INVENTORY.GetValueOrDefault() == true)
                            {
                                var preQoh = contactLensBranch.QOH.GetValueOrDefault();

                                #region Update Branch QOH
                                // A null QOH is treated as 0 before the arrived quantity is added.
                                contactLensBranch.QOH = contactLensBranch.QOH.GetValueOrDefault() + stockItem.Qty;
                                postQoh = contactLensBranch.QOH;
                                branchHasUpdate = true;
                                #endregion

                                #region Create QOH Audit
                                // Every QOH change gets its own QOH_AUDIT row with the before and
                                // after values. The row is stamped with a fresh
                                // GetLanlazoAddEditDate value and Username, not the header's
                                // DATE_ADDED.
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = contactLensBranch.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = stockItem.Qty,
                                    PRE_QOH = preQoh,
                                    POST_QOH = contactLensBranch.QOH,
                                    BARCODE = stockItem.Barcode,
                                    SUPPLIER_STOCK_CODE = stockItem.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = stockItem.Description,
                                    INVENTORY_TYPE = (int)StockType.ContactLens,
                                    DISPLAY = false,
                                    CONSIGNMENT = false,
                                    SUPPLIER_IDENTIFIER = inventoryArrivalModel.SUPPLIER_IDENTIFIER
                                });
                                #endregion
                            }

                            // The edit stamp reuses the header's user and date, so every branch
                            // record changed by one arrival shares that stamp.
                            if (branchHasUpdate)
                            {
                                contactLensBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                contactLensBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Contact lens tints: only COSTEX and COSTINC are kept in step. List
                        // price, QOH and flags are not touched.
                        case StockType.ContactLensTint:
                            var contactLensTintBranch = (CONTACTLENS_TINT_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (contactLensTintBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", contactLensTintBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    contactLensTintBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (contactLensTintBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", contactLensTintBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    contactLensTintBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }
                            }
                            if (branchHasUpdate)
                            {
                                contactLensTintBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                contactLensTintBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Other items: cost, list price and QOH are handled as for contact lenses,
                        // and the QOH audit records the branch's CONSIGNMENT value.
                        case StockType.Other:
                            var otherItemBranch = (ITEMS_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (otherItemBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", otherItemBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    otherItemBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (otherItemBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", otherItemBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    otherItemBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }

                                if (otherItemBranch.LISTPRICEEX != cost)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("LISTPRICEEX", otherItemBranch.LISTPRICEEX?.ToString(), $"{cost}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    otherItemBranch.LISTPRICEEX = cost;
                                    branchHasUpdate = true;
                                }
                            }

                            // The audit row below is written before the consignment check further
                            // down, so it records CONSIGNMENT as it stood before this arrival.
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentInvoice && inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.DisplayInvoice && otherItemBranch.INVENTORY.GetValueOrDefault() == true)
                            {
                                var preQoh = otherItemBranch.QOH.GetValueOrDefault();

                                #region Update Branch QOH
                                otherItemBranch.QOH = otherItemBranch.QOH.GetValueOrDefault() + stockItem.Qty;
                                postQoh = otherItemBranch.QOH;
                                branchHasUpdate = true;
                                #endregion

                                #region Create QOH Audit

                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = otherItemBranch.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = stockItem.Qty,
                                    PRE_QOH = preQoh,
                                    POST_QOH = otherItemBranch.QOH,
                                    BARCODE = stockItem.Barcode,
                                    SUPPLIER_STOCK_CODE = stockItem.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = stockItem.Description,
                                    INVENTORY_TYPE = (int)StockType.Other,
                                    DISPLAY = false,
                                    CONSIGNMENT = otherItemBranch.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryArrivalModel.SUPPLIER_IDENTIFIER
                                });
                                #endregion
                            }

                            // Any arrival type except a plain invoice marks the branch record as
                            // consignment stock, including display invoices and consignment notes.
                            // A flag that is already true is left alone and not logged.
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.Invoice && !otherItemBranch.CONSIGNMENT.GetValueOrDefault())
                            {
                                transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("CONSIGNMENT", otherItemBranch.CONSIGNMENT?.ToString(), "True")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                otherItemBranch.CONSIGNMENT = true;
                                branchHasUpdate = true;
                            }

                            // The stamp is set when any of the cost, list price, QOH or
                            // consignment changes above fired.
                            if (branchHasUpdate)
                            {
                                otherItemBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                otherItemBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Solutions follow the same rules as other items: costs, list price, QOH
                        // and the consignment flag.
                        case StockType.Solution:
                            var solutionBranch = (SOLUTIONS_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (solutionBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", solutionBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    solutionBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (solutionBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", solutionBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    solutionBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }

                                if (solutionBranch.LISTPRICEEX != cost)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("LISTPRICEEX", solutionBranch.LISTPRICEEX?.ToString(), $"{cost}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    solutionBranch.LISTPRICEEX = cost;
                                    branchHasUpdate = true;
                                }
                            }

                            // Same QOH rule as other items: consignment and display invoices add
                            // no stock.
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentInvoice && inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.DisplayInvoice && solutionBranch.INVENTORY.GetValueOrDefault() == true)
                            {
                                var preQoh = solutionBranch.QOH.GetValueOrDefault();

                                #region Update Branch QOH
                                solutionBranch.QOH = solutionBranch.QOH.GetValueOrDefault() + stockItem.Qty;
                                postQoh = solutionBranch.QOH;
                                branchHasUpdate = true;
                                #endregion

                                #region Create QOH Audit
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = solutionBranch.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = stockItem.Qty,
                                    PRE_QOH = preQoh,
                                    POST_QOH = solutionBranch.QOH,
                                    BARCODE = stockItem.Barcode,
                                    SUPPLIER_STOCK_CODE = stockItem.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = stockItem.Description,
                                    INVENTORY_TYPE = (int)StockType.Solution,
                                    DISPLAY = false,
                                    CONSIGNMENT = solutionBranch.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryArrivalModel.SUPPLIER_IDENTIFIER
                                });
                                #endregion
                            }

                            // As for other items, every type except a plain invoice sets
                            // CONSIGNMENT. The change is logged only when the flag moves from
                            // false or null.
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.Invoice && !solutionBranch.CONSIGNMENT.GetValueOrDefault())
                            {
                                transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("CONSIGNMENT", solutionBranch.CONSIGNMENT?.ToString(), "True")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                solutionBranch.CONSIGNMENT = true;
                                branchHasUpdate = true;
                            }

                            if (branchHasUpdate)
                            {
                                solutionBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                solutionBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Spectacle frames: cost, list price and QOH as above, plus separate
                        // consignment and display rules. The QOH audit copies the branch's DISPLAY
                        // and CONSIGNMENT values before either flag changes below.
                        case StockType.SpectacleFrame:
                            var spectacleFrameBranch = (SPECFRAME_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (spectacleFrameBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", spectacleFrameBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleFrameBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (spectacleFrameBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", spectacleFrameBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleFrameBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }

                                if (spectacleFrameBranch.LISTPRICEEX != cost)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("LISTPRICEEX", spectacleFrameBranch.LISTPRICEEX?.ToString(), $"{cost}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleFrameBranch.LISTPRICEEX = cost;
                                    branchHasUpdate = true;
                                }
                            }
                            
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentInvoice && inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.DisplayInvoice && spectacleFrameBranch.INVENTORY.GetValueOrDefault() == true)
                            {
                                var preQoh = spectacleFrameBranch.QOH.GetValueOrDefault();

                                #region Update Branch QOH
                                spectacleFrameBranch.QOH = spectacleFrameBranch.QOH.GetValueOrDefault() + stockItem.Qty;
                                postQoh = spectacleFrameBranch.QOH;
                                branchHasUpdate = true;
                                #endregion

                                #region Create QOH Audit
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = spectacleFrameBranch.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = stockItem.Qty,
                                    PRE_QOH = preQoh,
                                    POST_QOH = spectacleFrameBranch.QOH,
                                    BARCODE = stockItem.Barcode,
                                    SUPPLIER_STOCK_CODE = stockItem.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = stockItem.Description,
                                    INVENTORY_TYPE = (int)StockType.SpectacleFrame,
                                    DISPLAY = spectacleFrameBranch.DISPLAY.GetValueOrDefault(),
                                    CONSIGNMENT = spectacleFrameBranch.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryArrivalModel.SUPPLIER_IDENTIFIER
                                });
                                #endregion
                            }

                            // Frames become consignment stock on a consignment note, or on a
                            // consignment invoice when they are not already display frames. An
                            // existing true flag is left as is. For example, a consignment invoice
                            // with DISPLAY true leaves CONSIGNMENT untouched.
                            if ((inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.ConsignmentNote ||
                                (inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.ConsignmentInvoice &&
                                spectacleFrameBranch.DISPLAY.GetValueOrDefault() == false)) &&
                                spectacleFrameBranch.CONSIGNMENT.GetValueOrDefault() == false)
                            {
                                transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("CONSIGNMENT", spectacleFrameBranch.CONSIGNMENT?.ToString(), "True")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                spectacleFrameBranch.CONSIGNMENT = true;
                                branchHasUpdate = true;
                            }

                            // A display invoice marks the frame as display stock. The QOH block
                            // above was skipped for display invoices, so this flag is the branch's
                            // only stock change on such an arrival apart from costs.
                            if (inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.DisplayInvoice && spectacleFrameBranch.DISPLAY.GetValueOrDefault() == false)
                            {
                                transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("DISPLAY", spectacleFrameBranch.DISPLAY?.ToString(), "True")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                spectacleFrameBranch.DISPLAY = true;
                                branchHasUpdate = true;
                            }

                            // Frames can be stamped for a cost change, a QOH change or either flag
                            // change.
                            if (branchHasUpdate)
                            {
                                spectacleFrameBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                spectacleFrameBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Spectacle lenses: costs, list price and QOH only. No flag changes, and
                        // the QOH audit writes DISPLAY and CONSIGNMENT as false.
                        case StockType.SpectacleLens:
                            var spectacleLensBranch = (SPECLENSES_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (spectacleLensBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", spectacleLensBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleLensBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (spectacleLensBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", spectacleLensBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleLensBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }

                                if (spectacleLensBranch.LISTPRICEEX != cost)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("LISTPRICEEX", spectacleLensBranch.LISTPRICEEX?.ToString(), $"{cost}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleLensBranch.LISTPRICEEX = cost;
                                    branchHasUpdate = true;
                                }
                            }
                            
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentInvoice && inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.DisplayInvoice && spectacleLensBranch.INVENTORY.GetValueOrDefault() == true)
                            {
                                var preQoh = spectacleLensBranch.QOH.GetValueOrDefault();

                                #region Update Branch QOH
                                spectacleLensBranch.QOH = spectacleLensBranch.QOH.GetValueOrDefault() + stockItem.Qty;
                                postQoh = spectacleLensBranch.QOH;
                                branchHasUpdate = true;
                                #endregion

                                #region Create QOH Audit
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = spectacleLensBranch.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = stockItem.Qty,
                                    PRE_QOH = preQoh,
                                    POST_QOH = spectacleLensBranch.QOH,
                                    BARCODE = stockItem.Barcode,
                                    SUPPLIER_STOCK_CODE = stockItem.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = stockItem.Description,
                                    INVENTORY_TYPE = (int)StockType.SpectacleLens,
                                    DISPLAY = false,
                                    CONSIGNMENT = false,
                                    SUPPLIER_IDENTIFIER = inventoryArrivalModel.SUPPLIER_IDENTIFIER
                                });
                                #endregion
                            }

                            if (branchHasUpdate)
                            {
                                spectacleLensBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                spectacleLensBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Spectacle lens add-ons: only COSTEX and COSTINC, as for contact lens
                        // tints.
                        case StockType.SpectacleLensAddon:
                            var spectacleLensAddonBranch = (SPECTACLELENS_ADDON_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (spectacleLensAddonBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", spectacleLensAddonBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleLensAddonBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (spectacleLensAddonBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", spectacleLensAddonBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleLensAddonBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }
                            }

                            if (branchHasUpdate)
                            {
                                spectacleLensAddonBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                spectacleLensAddonBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Spectacle lens tints: only COSTEX and COSTINC. QOH and list price stay
                        // unchanged.
                        case StockType.SpectacleLensTint:
                            var spectacleLensTintBranch = (SPECTACLELENS_TINT_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (spectacleLensTintBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", spectacleLensTintBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleLensTintBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (spectacleLensTintBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", spectacleLensTintBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    spectacleLensTintBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }
                            }

                            if (branchHasUpdate)
                            {
                                spectacleLensTintBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                spectacleLensTintBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                        // Sunglasses follow spectacle frames exactly: costs, list price, QOH with
                        // DISPLAY and CONSIGNMENT copied into the audit, then the consignment and
                        // display rules.
                        case StockType.Sunglass:
                            var sunglassBranch = (SUNGLASS_BRANCH)stockItem.ItemBranch;
                            if(inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote) 
                            {
                                if (sunglassBranch.COSTEX != costWithDiscount)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTEX", sunglassBranch.COSTEX?.ToString(), $"{costWithDiscount}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    sunglassBranch.COSTEX = costWithDiscount;
                                    branchHasUpdate = true;
                                }

                                if (sunglassBranch.COSTINC != costincGst)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("COSTINC", sunglassBranch.COSTINC?.ToString(), $"{costincGst}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    sunglassBranch.COSTINC = costincGst;
                                    branchHasUpdate = true;
                                }

                                if (sunglassBranch.LISTPRICEEX != cost)
                                {
                                    transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("LISTPRICEEX", sunglassBranch.LISTPRICEEX?.ToString(), $"{cost}")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                    sunglassBranch.LISTPRICEEX = cost;
                                    branchHasUpdate = true;
                                }
                            }
                            
                            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentInvoice && inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.DisplayInvoice && sunglassBranch.INVENTORY.GetValueOrDefault() == true)
                            {
                                var preQoh = sunglassBranch.QOH.GetValueOrDefault();

                                #region Update Branch QOH
                                sunglassBranch.QOH = sunglassBranch.QOH.GetValueOrDefault() + stockItem.Qty;
                                postQoh = sunglassBranch.QOH;
                                branchHasUpdate = true;
                                #endregion

                                #region Create QOH Audit
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = sunglassBranch.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = stockItem.Qty,
                                    PRE_QOH = preQoh,
                                    POST_QOH = sunglassBranch.QOH,
                                    BARCODE = stockItem.Barcode,
                                    SUPPLIER_STOCK_CODE = stockItem.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = stockItem.Description,
                                    INVENTORY_TYPE = (int)StockType.Sunglass,
                                    DISPLAY = sunglassBranch.DISPLAY.GetValueOrDefault(),
                                    CONSIGNMENT = sunglassBranch.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryArrivalModel.SUPPLIER_IDENTIFIER
                                });
                                #endregion
                            }

                            // Same consignment rule as frames: a consignment note, or a
                            // consignment invoice on a non-display branch record.
                            if ((inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.ConsignmentNote ||
                                (inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.ConsignmentInvoice &&
                                sunglassBranch.DISPLAY.GetValueOrDefault() == false)) &&
                                sunglassBranch.CONSIGNMENT.GetValueOrDefault() == false)
                            {
                                transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("CONSIGNMENT", sunglassBranch.CONSIGNMENT?.ToString(), "True")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                sunglassBranch.CONSIGNMENT = true;
                                branchHasUpdate = true;
                            }

                            // As with frames, a display invoice also sets DISPLAY_STOCK on this
                            // item's arrival line.
                            if (inventoryArrival.ARRIVAL_TYPE == (int)ArrivalType.DisplayInvoice && sunglassBranch.DISPLAY.GetValueOrDefault() == false)
                            {
                                transaction.Changes.Add(new TransactionDescription { Description = TransactionAction.Updated(GetPropertyApplicationNames("DISPLAY", sunglassBranch.DISPLAY?.ToString(), "True")), BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER });
                                sunglassBranch.DISPLAY = true;
                                branchHasUpdate = true;
                            }

                            if (branchHasUpdate)
                            {
                                sunglassBranch.USER_EDITED = inventoryArrival.USER_ADDED;
                                sunglassBranch.DATE_EDITED = inventoryArrival.DATE_ADDED;
                            }
                            break;
                    }

                    // The closing summary entry names the quantity, the arrival type's NAME and
                    // the invoice number. It carries postQoh so the resulting stock level is shown
                    // when it changed. First() is backed by the arrival type check in
                    // ModelIsValidAsync.
                    using (var src = new StaticReferenceIdController())
                    {
                        transaction.Changes.Add(new TransactionDescription 
                        { 
                            Description = $"{stockItem.Qty} unit{(stockItem.Qty.Equals(1) ? "" : "s")} arrived on {src.GetArrivalTypes((int)inventoryArrival.ARRIVAL_TYPE).First().NAME} {inventoryArrivalModel.INVOICE_NUMBER}",
                            BranchIdentifier = inventoryArrivalModel.BRANCH_IDENTIFIER,
                            QOH = postQoh
                        });
                    }

                    // Entries are handed to AddStockTransactions only after all lines are
                    // processed, still inside the same database transaction.
                    Transactions.Add(transaction);
                }
            }

            // Header totals are finalised only for types other than consignment note. TOTAL_GST
            // gains the tax parts of freight and other items (INCGST minus EXGST for each),
            // SUB_TOTAL gains the other-item ex-tax amount, and freight enters the total directly.
            if (inventoryArrival.ARRIVAL_TYPE != (int)ArrivalType.ConsignmentNote)
            {
                inventoryArrival.TOTAL_GST += ((inventoryArrival.FREIGHT_INCGST.Value - inventoryArrival.FREIGHT_EXGST.Value) + (inventoryArrival.OTHERITEM_AMOUNTINC.Value - inventoryArrival.OTHERITEM_AMOUNTEX.Value));
                inventoryArrival.SUB_TOTAL += inventoryArrival.OTHERITEM_AMOUNTEX.Value;
                // Example: lines give SUB_TOTAL 50, DISCOUNT 5 and line GST g; freight is 20
                // ex-tax and non-taxable; other items are 10 ex-tax and non-taxable. SUB_TOTAL
                // becomes 60, TOTAL_GST stays g, and the total is 60 - 5 + 20 + g, that is 75 + g.
                var total = inventoryArrival.SUB_TOTAL.Value - inventoryArrival.DISCOUNT.Value + inventoryArrival.FREIGHT_EXGST.Value + inventoryArrival.TOTAL_GST.Value;
                inventoryArrival.TOTAL = total.FormatDecimal(2);
            }
        }

        /// <summary>
        /// Lets the base controller read the key of a saved arrival. The record must be a
        /// STOCK_ARRIVAL or the cast throws.
        /// </summary>
        internal override long GetRecordId(object record)
        {
            return ((STOCK_ARRIVAL)record).ID;
        }

        /// <summary>
        /// Turns a column name and its old and new values into the label and display strings used
        /// in change descriptions. Money columns get a readable label and a "$" prefix before
        /// FormatDecimalString(2). Blank or null values pass through unchanged, so a missing old
        /// cost shows without a "$". CONSIGNMENT only gets a label, and any other name, such as
        /// DISPLAY, passes through entirely unchanged.
        /// </summary>
        private Tuple<string, string, string> GetPropertyApplicationNames(string dbName, string orgValue, string curValue)
        {
            string lanlazoName = dbName;
            string lanlazoOrgValue = orgValue;
            string lanlazoCurValue = curValue;

            switch (dbName)
            {
                case "COSTINC":
                    lanlazoName = "Cost (Inc-Tax)";
                    if (!string.IsNullOrWhiteSpace(orgValue)) lanlazoOrgValue = $"${orgValue.FormatDecimalString(2)}";
                    if (!string.IsNullOrWhiteSpace(curValue)) lanlazoCurValue = $"${curValue.FormatDecimalString(2)}";
                    break;
                // Example: ("COSTEX", null, "11.25") returns "Cost (Ex-Tax)", null, and "$"
                // followed by FormatDecimalString(2) of "11.25".
                case "COSTEX":
                    lanlazoName = "Cost (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(orgValue)) lanlazoOrgValue = $"${orgValue.FormatDecimalString(2)}";
                    if (!string.IsNullOrWhiteSpace(curValue)) lanlazoCurValue = $"${curValue.FormatDecimalString(2)}";
                    break;
                case "LISTPRICEEX":
                    lanlazoName = "List Price (Ex-Tax)";
                    if (!string.IsNullOrWhiteSpace(orgValue)) lanlazoOrgValue = $"${orgValue.FormatDecimalString(2)}";
                    if (!string.IsNullOrWhiteSpace(curValue)) lanlazoCurValue = $"${curValue.FormatDecimalString(2)}";
                    break;
                // The value strings stay as given here; the callers pass the stored flag's text
                // and "True".
                case "CONSIGNMENT":
                    lanlazoName = "Consignment";
                    break;
            }

            // Tuple order is label, old value, new value, matching the argument order expected by
            // TransactionAction.Updated at each call site.
            return new Tuple<string, string, string>(lanlazoName, lanlazoOrgValue, lanlazoCurValue);
        }
    }
}
