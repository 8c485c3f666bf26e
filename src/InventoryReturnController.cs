/*
 * Handles the POST of an inventory return to a supplier. It validates the request, builds the
 * return header and one line per returned stock item, lowers branch quantity on hand with an audit
 * row where the branch tracks inventory, and records a stock transaction per item. ModelIsValid
 * must run first because it fills Items and sets error, which Post and TransferItems both read.
 * Inside one database transaction, Transfer fills the header, a first save gives it an ID,
 * TransferItems uses that ID and builds Transactions, and a second save plus AddStockTransactions
 * finish the work before the commit.
 */
using Common.ReferenceData;
using Common.Utils;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Creates STOCK_RETURN records from an InventoryReturnModel and exposes their ID to the base
    /// controller through GetRecordId.
    /// </summary>
    public class InventoryReturnController : StockItemBaseODataController
    {
        /// <summary>
        /// Filled by ModelIsValid with one resolved StockItem per request entry, with Qty and
        /// ListPriceEx taken from the request; TransferItems walks this list, so it must be built
        /// before TransferItems runs.
        /// </summary>
        private List<StockItem> Items { get; set; }
        /// <summary>
        /// Gathers one StockItemTransaction for each item that has a branch row; Post hands the
        /// whole list to AddStockTransactions after TransferItems has finished.
        /// </summary>
        private List<StockItemTransaction> Transactions { get; set; } = new List<StockItemTransaction>();

        // POST odata/InventoryReturn
        public async Task<IHttpActionResult> Post(InventoryReturnModel model)
        {
            // Validate access & request
            AuthenticateUser(ApiResource.InventoryReturns, HttpMethodType.POST);
            // ModelIsValid stops at the first failed check and leaves its code and message in
            // error, which is raised here as a BadRequest before any database write begins.
            if (!ModelIsValid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // Transfer into Models
            STOCK_RETURN inventoryReturn = new STOCK_RETURN();
            // The header, its lines, the QOH changes, the audit rows and the stock transactions
            // all share this one transaction, so a failure at any step rolls all of them back.
            using (DbContextTransaction dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // Transfer details
                    await Transfer(model, inventoryReturn).ConfigureAwait(false);

                    // Setup inventory return, in order to establish ID to input onto transactions.
                    db.STOCK_RETURN.Add(inventoryReturn);
                    // This first save creates the header row and gives inventoryReturn its ID,
                    // which TransferItems writes into each transaction's LocationId and history
                    // text. Without it those would carry the unsaved default ID.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // Transfer items & contribute to qoh's
                    await TransferItems(model, inventoryReturn).ConfigureAwait(false);

                    // Finalise transactions
                    AddStockTransactions(Transactions);

                    // Save again to update items with stock return id, and finalise stock transaction changes
                    await db.SaveChangesAsync().ConfigureAwait(false);
                    // The commit only comes after the second save, so lines and QOH changes are
                    // never kept without their header.
                    dbTransaction.Commit();
                }
                catch (DbEntityValidationException ex)
                {
                    // Entity validation failures are turned into error and rolled back. The
                    // exception is not rethrown, so control still reaches the return below.
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                    dbTransaction.Rollback();
                }
                catch (Exception ex)
                {
                    // Any other failure from the two saves or the transfer steps is recorded the
                    // same way and also rolled back without being rethrown.
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
            }
            
            // Both the committed and the rolled-back paths end here; a failure reaches
            // GetActionResult only through the error field set in the catch blocks.
            return GetActionResult(inventoryReturn.ID, HttpMethodType.POST);
        }

        // Validation
        private bool ModelIsValid(InventoryReturnModel model)
        {
            // The checks run in a fixed order and each one returns at once on failure, so error
            // always describes the first problem found.
            if (RequestIsInvalid(model)) return false;

            if (ValueIsMissing(nameof(model.BRANCH_IDENTIFIER), model.BRANCH_IDENTIFIER)) return false;
            // The branch must match an existing BRANCHes row by IDENTIFIER, not just be present.
            if (ValueIsNotFound(nameof(model.BRANCH_IDENTIFIER), db.BRANCHes.Any(p => p.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)))) return false;

            if (ValueIsMissing(nameof(model.SUPPLIER_IDENTIFIER), model.SUPPLIER_IDENTIFIER)) return false;
            // The supplier is checked the same way; GetStockItem later uses both identifiers to
            // resolve items.
            if (ValueIsNotFound(nameof(model.SUPPLIER_IDENTIFIER), db.SUPPLIERs.Any(s => s.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)))) return false;

            // Only the date part is compared, so a RETURN_DATE of today at any time passes and
            // tomorrow fails. A missing date skips the check, and Transfer then uses today.
            if (model.RETURN_DATE.HasValue && model.RETURN_DATE.Value.Date > DateTime.Today)
            {
                error = new ErrorMessageLocal
                {
                    Code = "851",
                    Message = "The RETURN_DATE cannot be a future date"
                };
                return false;
            }
                
            // The credit entry date follows the same day-level rule and may also be left out.
            if (model.CREDIT_ENT_DATE.HasValue && model.CREDIT_ENT_DATE.Value.Date > DateTime.Today)
            {
                error = new ErrorMessageLocal
                {
                    Code = "852",
                    Message = "The CREDIT_ENT_DATE cannot be a future date"
                };
                return false;
            }
                
            // The credit date follows the same rule with its own error code.
            if (model.CREDIT_DATE.HasValue && model.CREDIT_DATE.Value.Date > DateTime.Today)
            {
                error = new ErrorMessageLocal
                {
                    Code = "853",
                    Message = "The CREDIT_DATE cannot be a future date"
                };
                return false;
            }
                
            // RETURN_TYPE_ID is checked here so that later code can use RETURN_TYPE.Value
            // directly, and GetReturnTypes(...).First() finds its name.
            if (ValueIsMissing(nameof(model.RETURN_TYPE_ID), model.RETURN_TYPE_ID.ToString())) return false;
            // One reference lookup serves the return type check and every item's stock type check,
            // and it is disposed once the loop ends.
            using (StaticReferenceIdController referenceIds = new StaticReferenceIdController())
            {
                // An ID that is present but not listed by GetReturnTypes is rejected, which lets
                // TransferItems later call First() on the same lookup.
                if (ValueIsNotFound(nameof(model.RETURN_TYPE_ID), referenceIds.GetReturnTypes(model.RETURN_TYPE_ID).Any())) return false;

                // A null or empty ITEMS list fails with its own code, before the item loop starts.
                if (model.ITEMS == null || !model.ITEMS.Any())
                {
                    error = new ErrorMessageLocal
                    {
                        Code = "850",
                        Message = "At least one ITEM needs to be included in the Inventory Return!"
                    };
                    return false;
                }

                // The list is rebuilt on each validation. If a later item fails, the partly filled
                // list stays, but Post throws before anything reads it.
                Items = new List<StockItem>();
                foreach (InventoryReturnItemsModel iri in model.ITEMS)
                {
                    // Validate items
                    if (ValueIsMissing("ITEMS.STOCK_TYPE_ID", iri.STOCK_TYPE_ID)) return false;
                    // Each item's stock type must be listed by GetStockTypes, since TransferItems
                    // chooses the branch entity type from it.
                    if (ValueIsNotFound("ITEMS.STOCK_TYPE_ID", iri.STOCK_TYPE_ID, referenceIds.GetStockTypes(iri.STOCK_TYPE_ID).Any())) return false;

                    // Get StockItem for use within later code & within transfer
                    if (ValueIsMissing("ITEMS.ID", iri.ID)) return false;
                    // The item is looked up by its ID and stock type within the request's supplier
                    // and branch; null means no match for that combination.
                    StockItem item = GetStockItem(iri.ID, iri.STOCK_TYPE_ID, model.SUPPLIER_IDENTIFIER, model.BRANCH_IDENTIFIER);
                    // The extra text marks the failure as not found for the given supplier, not as
                    // not existing at all.
                    if (ValueIsNotFound("ITEMS.ID", iri.ID, item != null, "for the given supplier")) return false;

                    if (ValueIsMissing("ITEMS.QTY", iri.QTY)) return false;
                    // Quantity must be strictly positive, so 0 and negative counts are rejected
                    // before they reach QOH.
                    if (ValueIsNotAllowed("ITEMS.QTY", iri.QTY, iri.QTY.Value > 0)) return false;

                    // A list price is optional, but if sent it must be zero or more; 0 is allowed.
                    if (iri.LIST_PRICEEX.HasValue && ValueIsNotAllowed("ITEMS.LIST_PRICEEX", iri.LIST_PRICEEX, iri.LIST_PRICEEX.Value >= 0)) return false;

                    // Request values override the looked-up item: a sent price of 12.50 replaces
                    // the stock price, and a missing one keeps the item's own ListPriceEx.
                    item.Qty = iri.QTY.Value;
                    item.ListPriceEx = iri.LIST_PRICEEX.HasValue ? iri.LIST_PRICEEX.GetValueOrDefault() : item.ListPriceEx;
                    // Each request entry adds its own entry, so an ID sent twice becomes two
                    // return lines and two QOH reductions.
                    Items.Add(item);
                }
            }
            // Reaching this point means Items holds one resolved entry per request item.
            return true;
        }


        // Establish inventory return
        private async Task Transfer(InventoryReturnModel inventoryReturnModel, STOCK_RETURN inventoryReturn)
        {
            // Zero is passed through the same FormatDecimal as the other amounts, so all stored
            // zeros have the same format.
            decimal zeroDecimal = Formats.FormatDecimal(0M);
            // Generated
            inventoryReturn.DATE_ADDED = GetLanlazoAddEditDate();
            inventoryReturn.USER_ADDED = Username;
            // A new return has never been edited, so both edit fields start empty.
            inventoryReturn.USER_EDITED = null;
            inventoryReturn.DATE_EDITED = null;
            // Based on model
            inventoryReturn.BRANCH_IDENTIFIER = inventoryReturnModel.BRANCH_IDENTIFIER;
            inventoryReturn.COMMENTS = inventoryReturnModel.COMMENTS;
            // Static flags, irrelevant here
            inventoryReturn.EXPORTED = false;
            inventoryReturn.EXPORTED_C = false;
            inventoryReturn.EXPORTED_D = false;
            inventoryReturn.EQ_CREDIT_APPLIED = false;
            inventoryReturn.EQ_HOLD = false;
            // Other corresponding columns
            inventoryReturn.EQ_CREDIT_APPLIED = false;
            // GST_RATE and PAID start at zero; nothing in this controller changes them later.
            inventoryReturn.GST_RATE = zeroDecimal;
            inventoryReturn.PAID = zeroDecimal;
            // Return details
            inventoryReturn.RETURN_FREIGHT_IS_GST = inventoryReturnModel.FREIGHT_IS_GST.GetValueOrDefault();
            inventoryReturn.RETURN_FREIGHT_EXGST = Formats.FormatDecimal(inventoryReturnModel.FREIGHT_EXGST.GetValueOrDefault());
            // The incl. figure is the excl. amount plus tax only when flagged. For example,
            // freight 20.00 with a tax result of 2.00 gives 22.00, and 20.00 unflagged stays
            // 20.00.
            inventoryReturn.RETURN_FREIGHT_INCGST = Formats.FormatDecimal(inventoryReturn.RETURN_FREIGHT_EXGST.Value + (inventoryReturn.RETURN_FREIGHT_IS_GST.Value ? await CalculateTaxAmountWithRate(inventoryReturn.RETURN_FREIGHT_EXGST.Value).ConfigureAwait(false) : 0));
            // A missing other-item amount becomes 0, so its incl. figure below is also 0.
            inventoryReturn.RETURN_OTHERITEM_AMOUNTEX = Formats.FormatDecimal(inventoryReturnModel.OTHERITEM_AMOUNTEX.GetValueOrDefault());
            inventoryReturn.RETURN_OTHERITEM_IS_GST = inventoryReturnModel.OTHERITEM_IS_GST.GetValueOrDefault();
            // The same rule as freight: the incl. amount adds tax only when
            // RETURN_OTHERITEM_IS_GST is true.
            inventoryReturn.RETURN_OTHERITEM_AMOUNTINC = Formats.FormatDecimal(inventoryReturn.RETURN_OTHERITEM_AMOUNTEX.Value + (inventoryReturn.RETURN_OTHERITEM_IS_GST.Value ? await CalculateTaxAmountWithRate(inventoryReturn.RETURN_OTHERITEM_AMOUNTEX.Value).ConfigureAwait(false) : 0));
            inventoryReturn.RETURN_OTHERITEM_DETAILS = inventoryReturnModel.OTHERITEM_DETAILS;
            inventoryReturn.REFERENCE = inventoryReturnModel.REFERENCE;
            inventoryReturn.RETURN_CREDIT_DATE = inventoryReturnModel.CREDIT_DATE;
            inventoryReturn.RETURN_CREDIT_ENT_DATE = inventoryReturnModel.CREDIT_ENT_DATE;
            inventoryReturn.RETURN_CREDITNOTE_NO = inventoryReturnModel.CREDITNOTE_NO;
            // With no return date, today is used, and the time part is dropped in both cases.
            inventoryReturn.RETURN_DATE = inventoryReturnModel.RETURN_DATE.GetValueOrDefault(DateTime.Today).Date;
            inventoryReturn.RETURN_OTHERITEM_DETAILS = inventoryReturnModel.OTHERITEM_DETAILS;
            // TransferItems reads RETURN_TYPE.Value many times; ModelIsValid has already checked
            // the ID against the reference list.
            inventoryReturn.RETURN_TYPE = inventoryReturnModel.RETURN_TYPE_ID;
            // The totals start at zero, and TransferItems adds to them per item and then for
            // freight and other items.
            inventoryReturn.SUB_TOTAL = 0.00M;
            inventoryReturn.SUPPLIER_IDENTIFIER = inventoryReturnModel.SUPPLIER_IDENTIFIER;
            inventoryReturn.TOTAL = 0.00M;
            inventoryReturn.TOTAL_GST = 0.00M;
        }


        // Create items and adjust QOH/QOH_Audits
        private async Task TransferItems(InventoryReturnModel inventoryReturnModel, STOCK_RETURN inventoryReturn)
        {
            // Used for the GST and extended fields of SupplierCredit lines and for the cost and
            // sell prices on every line.
            decimal zeroDecimal = Formats.FormatDecimal(0M);
            // Items comes from ModelIsValid with the request's quantities and prices already
            // applied.
            foreach (StockItem item in Items)
            {
                // Establish extendedEx and corresponding gst
                decimal extendedEx = item.ListPriceEx * item.Qty;
                decimal gst = item.IsTaxable ? await CalculateTaxAmountWithRate(extendedEx).ConfigureAwait(false) : 0.00M;

                // Create return item link
                inventoryReturn.STOCK_RETURN_ITEMS.Add(new STOCK_RETURN_ITEMS()
                {
                    BARCODE = item.Barcode,
                    DATE_ADDED = inventoryReturn.DATE_ADDED,
                    USER_ADDED = inventoryReturn.USER_ADDED,
                    DESCRIPTION = item.Description,
                    GST = inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) ? zeroDecimal : Formats.FormatDecimal(gst),
                    IS_GST = item.IsTaxable,
                    LIST_PRICEEX = Formats.FormatDecimal(item.ListPriceEx),
                    EXTENDEDEX = inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) ? zeroDecimal : Formats.FormatDecimal(extendedEx),
                    QTY = item.Qty,
                    STOCK_TYPE = (double)item.StockType,
                    STOCK_ID = item.StockId,
                    COSTEX = zeroDecimal,
                    EXPORTED = false,
                    EXPORTED_C = false,
                    EXPORTED_D = false,
                    EQ_CREDIT_APPLIED = false,
                    SELL_PRICEEX = zeroDecimal
                });

                // Establish totals for column order
                if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.FloorPlanConsignment))
                {
                    // Floor plan consignment returns leave their totals at zero. Other types,
                    // SupplierCredit included, add the computed gst and extendedEx here even where
                    // the stored line shows zero.
                    inventoryReturn.TOTAL_GST += gst;
                    inventoryReturn.SUB_TOTAL += extendedEx;
                }

                // Adjust QOH, based on the stock type
                if (item.ItemBranch != null)
                {
                    // A transaction and any QOH change are only made for items with a branch row;
                    // items without one still get a return line.
                    StockItemTransaction transaction = new StockItemTransaction()
                    {
                        UserAdded = inventoryReturn.USER_ADDED,
                        StockId = item.StockId,
                        StockType = item.StockType,
                        TransactionType = TransactionType.Modified,
                        Barcode = item.Barcode,
                        Changes = new List<TransactionDescription>(),
                        Location = "Inventory Return",
                        LocationId = inventoryReturn.ID
                    };

                    // The branch row's concrete type depends on the stock type, so each case casts
                    // and applies the same QOH rule. A stock type outside these cases still gets a
                    // transaction but no QOH change.
                    switch (item.StockType)
                    {
                        case StockType.ContactLens:
                            // Contact lens branch rows are changed directly; the second save in
                            // Post writes the edit.
                            CONTACTLENSES_BRANCH CL = (CONTACTLENSES_BRANCH)item.ItemBranch;
                            // QOH is lowered only when the return is not a SupplierCredit and the
                            // branch row's INVENTORY flag is true; a null flag counts as false.
                            if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) && CL.INVENTORY.GetValueOrDefault())
                            {
                                CL.USER_EDITED = inventoryReturn.USER_ADDED; CL.DATE_EDITED = inventoryReturn.DATE_ADDED;
                                // Add to audit
                                long? preQOH = CL.QOH;
                                // A null QOH counts as 0 and nothing stops it at zero: QOH 5 less
                                // qty 2 gives 3, and null less 2 gives -2.
                                CL.QOH = CL.QOH.GetValueOrDefault() - item.Qty;
                                // The audit row keeps the QOH before and after the change, along
                                // with the quantity, branch and supplier.
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = CL.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = item.Qty,
                                    PRE_QOH = preQOH,
                                    POST_QOH = CL.QOH,
                                    BARCODE = item.Barcode,
                                    SUPPLIER_STOCK_CODE = item.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = item.Description,
                                    INVENTORY_TYPE = (int)StockType.ContactLens,
                                    DISPLAY = false,
                                    CONSIGNMENT = false,
                                    SUPPLIER_IDENTIFIER = inventoryReturnModel.SUPPLIER_IDENTIFIER
                                });
                            }
                            break;
                        case StockType.Other:
                            // Other stock follows the same rule, but its audit row takes
                            // CONSIGNMENT from the branch row.
                            ITEMS_BRANCH I = (ITEMS_BRANCH)item.ItemBranch;
                            if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) && I.INVENTORY.GetValueOrDefault())
                            {
                                I.USER_EDITED = inventoryReturn.USER_ADDED; I.DATE_EDITED = inventoryReturn.DATE_ADDED;
                                // Add to audit
                                long? preQOH = I.QOH;
                                // The same subtraction as for contact lenses, with null treated as
                                // 0.
                                I.QOH = I.QOH.GetValueOrDefault() - item.Qty;
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = I.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = item.Qty,
                                    PRE_QOH = preQOH,
                                    POST_QOH = I.QOH,
                                    BARCODE = item.Barcode,
                                    SUPPLIER_STOCK_CODE = item.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = item.Description,
                                    INVENTORY_TYPE = (int)StockType.Other,
                                    DISPLAY = false,
                                    CONSIGNMENT = I.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryReturnModel.SUPPLIER_IDENTIFIER
                                });
                            }
                            break;
                        case StockType.Solution:
                            // For solutions, CONSIGNMENT is taken from the branch row and DISPLAY
                            // stays false.
                            SOLUTIONS_BRANCH S = (SOLUTIONS_BRANCH)item.ItemBranch;
                            if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) && S.INVENTORY.GetValueOrDefault())
                            {
                                S.USER_EDITED = inventoryReturn.USER_ADDED; S.DATE_EDITED = inventoryReturn.DATE_ADDED;
                                // Add to audit
                                long? preQOH = S.QOH;
                                // The same subtraction, with null counting as 0.
                                S.QOH = S.QOH.GetValueOrDefault() - item.Qty;
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = S.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = item.Qty,
                                    PRE_QOH = preQOH,
                                    POST_QOH = S.QOH,
                                    BARCODE = item.Barcode,
                                    SUPPLIER_STOCK_CODE = item.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = item.Description,
                                    INVENTORY_TYPE = (int)StockType.Solution,
                                    DISPLAY = false,
                                    CONSIGNMENT = S.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryReturnModel.SUPPLIER_IDENTIFIER
                                });
                            }
                            break;
                        case StockType.SpectacleFrame:
                            // Spectacle frames are the first case to take both DISPLAY and
                            // CONSIGNMENT from the branch row.
                            SPECFRAME_BRANCH SF = (SPECFRAME_BRANCH)item.ItemBranch;
                            if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) && SF.INVENTORY.GetValueOrDefault())
                            {
                                SF.USER_EDITED = inventoryReturn.USER_ADDED; SF.DATE_EDITED = inventoryReturn.DATE_ADDED;
                                // Add to audit
                                long? preQOH = SF.QOH;
                                // The same subtraction, with null counting as 0.
                                SF.QOH = SF.QOH.GetValueOrDefault() - item.Qty;
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = SF.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = item.Qty,
                                    PRE_QOH = preQOH,
                                    POST_QOH = SF.QOH,
                                    BARCODE = item.Barcode,
                                    SUPPLIER_STOCK_CODE = item.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = item.Description,
                                    INVENTORY_TYPE = (int)StockType.SpectacleFrame,
                                    DISPLAY = SF.DISPLAY.GetValueOrDefault(),
                                    CONSIGNMENT = SF.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryReturnModel.SUPPLIER_IDENTIFIER
                                });
                            }
                            break;
                        case StockType.SpectacleLens:
                            // Spectacle lenses, like contact lenses, record DISPLAY and
                            // CONSIGNMENT as false.
                            SPECLENSES_BRANCH SL = (SPECLENSES_BRANCH)item.ItemBranch;
                            if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) && SL.INVENTORY.GetValueOrDefault())
                            {
                                SL.USER_EDITED = inventoryReturn.USER_ADDED; SL.DATE_EDITED = inventoryReturn.DATE_ADDED;
                                // Add to audit
                                long? preQOH = SL.QOH;
                                // The same subtraction, with null counting as 0.
                                SL.QOH = SL.QOH.GetValueOrDefault() - item.Qty;
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = SL.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = item.Qty,
                                    PRE_QOH = preQOH,
                                    POST_QOH = SL.QOH,
                                    BARCODE = item.Barcode,
                                    SUPPLIER_STOCK_CODE = item.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = item.Description,
                                    INVENTORY_TYPE = (int)StockType.SpectacleLens,
                                    DISPLAY = false,
                                    CONSIGNMENT = false,
                                    SUPPLIER_IDENTIFIER = inventoryReturnModel.SUPPLIER_IDENTIFIER
                                });
                            }
                            break;
                        case StockType.Sunglass:
                            // Sunglasses take DISPLAY and CONSIGNMENT from the branch row, like
                            // frames.
                            SUNGLASS_BRANCH SG = (SUNGLASS_BRANCH)item.ItemBranch;
                            if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.SupplierCredit) && SG.INVENTORY.GetValueOrDefault())
                            {
                                SG.USER_EDITED = inventoryReturn.USER_ADDED; SG.DATE_EDITED = inventoryReturn.DATE_ADDED;
                                // Add to audit
                                long? preQOH = SG.QOH;
                                // The same subtraction, with null counting as 0.
                                SG.QOH = SG.QOH.GetValueOrDefault() - item.Qty;
                                db.QOH_AUDIT.Add(new QOH_AUDIT
                                {
                                    DATE_ADDED = GetLanlazoAddEditDate(),
                                    USER_ADDED = Username,
                                    BRANCH_IDENTIFIER = SG.BRANCH_IDENTIFIER,
                                    TYPE = 16,
                                    QTY = item.Qty,
                                    PRE_QOH = preQOH,
                                    POST_QOH = SG.QOH,
                                    BARCODE = item.Barcode,
                                    SUPPLIER_STOCK_CODE = item.SupplierStockCode,
                                    INVENTORY_DESCRIPTION = item.Description,
                                    INVENTORY_TYPE = (int)StockType.Sunglass,
                                    DISPLAY = SG.DISPLAY.GetValueOrDefault(),
                                    CONSIGNMENT = SG.CONSIGNMENT.GetValueOrDefault(),
                                    SUPPLIER_IDENTIFIER = inventoryReturnModel.SUPPLIER_IDENTIFIER
                                });
                            }
                            break;
                    }
                    // The history text uses the return's ID, which exists only after the first
                    // save. For example, qty 1 reads "1 unit returned on <type name> 42" and qty 3
                    // reads "3 units". ModelIsValid checked the return type against
                    // GetReturnTypes, so First() finds its name.
                    using (StaticReferenceIdController IdController = new StaticReferenceIdController())
                    {
                        transaction.Changes.Add(new TransactionDescription
                        {
                            Description = $"{item.Qty} unit{(item.Qty.Equals(1) ? "" : "s")} returned on " +
                            $"{IdController.GetReturnTypes(inventoryReturn.RETURN_TYPE.Value).First().NAME} {inventoryReturn.ID}",
                            BranchIdentifier = inventoryReturnModel.BRANCH_IDENTIFIER
                        });
                    }
                    // The transaction is kept even when no QOH changed, such as a SupplierCredit
                    // return or a branch without INVENTORY, so each branch-linked item gets a
                    // history entry.
                    Transactions.Add(transaction);
                    transaction = null;
                }
            }
            // Header totals skip floor plan consignment returns, which leaves them at zero. For
            // other types, items ex 37.50 with GST 3.75, freight 20.00/22.00 and other 10.00/11.00
            // give TOTAL_GST 6.75, SUB_TOTAL 47.50 and TOTAL 74.25.
            if (!inventoryReturn.RETURN_TYPE.Value.Equals((int)ReturnType.FloorPlanConsignment))
            {
                // The GST parts of freight and other items are found as incl. minus excl. and
                // added to the item GST.
                inventoryReturn.TOTAL_GST += (inventoryReturn.RETURN_FREIGHT_INCGST.Value - inventoryReturn.RETURN_FREIGHT_EXGST.Value)
                    + (inventoryReturn.RETURN_OTHERITEM_AMOUNTINC.Value - inventoryReturn.RETURN_OTHERITEM_AMOUNTEX.Value);
                // Other items go into SUB_TOTAL, but freight does not; freight excl. is added only
                // in the total below.
                inventoryReturn.SUB_TOTAL += inventoryReturn.RETURN_OTHERITEM_AMOUNTEX.Value;
                decimal total = (inventoryReturn.SUB_TOTAL.Value + inventoryReturn.RETURN_FREIGHT_EXGST.Value + inventoryReturn.TOTAL_GST.Value);
                inventoryReturn.TOTAL = Formats.FormatDecimal(total);
            }
        }

        /// <summary>
        /// Returns the record's ID after casting it to STOCK_RETURN; a record of any other type
        /// causes an InvalidCastException.
        /// </summary>
        internal override long GetRecordId(object record)
        {
            return ((STOCK_RETURN)record).ID;
        }
    }
}
