/*
 * Handles the creation of barcode queue entries for stock items held at a branch. Post
 * authenticates the caller, runs ModelIsValid, copies the request into a new BARCODE_QUEUE row
 * with Transfer, and saves it. ModelIsValid does more than check the request. It looks up the
 * stock item's barcode, description and quantity on hand at the branch and keeps them in the stb
 * field, which Transfer then reads, so validation must run first on the same controller instance.
 * ResourceExists and GetRecordId fill in base-class hooks for the BARCODE_QUEUE table.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using SolneLia.Models;
using System.Web.Http;
using SolneLia.Utils;
using Common.ReferenceData;
using Common.Utils.Http;

namespace SolneLia.Controllers {
    public class BarcodeQueueItemController : BaseODataController {
        /// <summary>
        /// Set by ModelIsValid when the stock item is found at the branch, and read by Transfer to
        /// fill the queue row's barcode, description and quantity.
        /// </summary>
        StockItemBranch stb;
        /// <summary>
        /// Authentication runs before any validation or database work. A failed validation throws
        /// instead of returning, carrying the code and message held in error.
        /// </summary>
        public async Task<IHttpActionResult> Post(BarcodeQueueItemModel model) {
            AuthenticateUser(ApiResource.BarcodeQueueItems, HttpMethodType.POST);
            if (!ModelIsValid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
            var barcodeQueue = new BARCODE_QUEUE();
            // Transfer must come after ModelIsValid because it reads stb, which only a successful
            // validation fills.
            Transfer(model, barcodeQueue);
            db.BARCODE_QUEUE.Add(barcodeQueue);
            // ConfigureAwait(false) lets the continuation resume without returning to the captured
            // request context.
            return await SaveChangesAsync(0, barcodeQueue, HttpMethodType.POST).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first one that fails. The order is:
        /// request, stock type present, stock type enabled for the barcode queue, branch present
        /// and known, stock id present, and item stocked at the branch. It returns true only when
        /// every check passes, and as a side effect it leaves the item's data in stb.
        /// </summary>
        private Boolean ModelIsValid(BarcodeQueueItemModel model) {
            Boolean isValid;

            if (RequestIsInvalid(model))
                isValid = false;
            else if (ValueIsMissing("STOCK_TYPE", model.STOCK_TYPE))
                isValid = false;
            else {
                // The using block disposes the reference-data controller once the stock-type check
                // is done.
                using(var srid = new StaticReferenceIdController()) {
                    var stockType = srid.GetStockTypes(model.STOCK_TYPE);
                    // Any is true only if at least one returned stock type has BARCODE_QUEUE set.
                    // An unknown code, which gives an empty result, therefore fails here as well.
                    if (ValueIsNotFound("STOCK_TYPE", stockType.Any(st => st.BARCODE_QUEUE))) {
                        isValid = false;
                        // Jumping to Exit leaves the using block, so srid is still disposed, and
                        // skips the remaining checks.
                        goto Exit;
                    }
                }
                // The branch must be given and must match an IDENTIFIER in BRANCHes before its
                // stock is looked up.
                if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER)) isValid = false;
                else if (ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)))) isValid = false;
                else if (ValueIsMissing("STOCK_ID", model.STOCK_ID)) isValid = false;
                else {
                    // Starts true, and each case below sets it false when its query returns no
                    // row.
                    Boolean resourceIsFound = true;
                    // The stock type selects which item table and per-branch table to query. Each
                    // query inner-joins the item to its branch rows and filters on both stock id
                    // and branch, so an item that exists but has no row for this branch yields
                    // null. If several branch rows match, FirstOrDefault keeps the first.
                    switch (model.STOCK_TYPE) {
                        case (long)StockType.ContactLens: // Contact Lens
                            // A null QOH on the branch row becomes a quantity of 0.
                            stb = (from i in db.CONTACTLENSES
                                   join b in db.CONTACTLENSES_BRANCH on i.ID equals b.CONTACTLENSESID
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = b.QOH ?? 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        case (long)StockType.ContactLensTint: // Contact Lens Tint
                            // The tint branch rows keep no quantity on hand, so Qty is 0. A null tint
                            // id is compared as 0.
                            stb = (from i in db.CONTACTLENS_TINT
                                   join b in db.CONTACTLENS_TINT_BRANCH on i.ID equals (b.CONTACTLENS_TINTID ?? 0L)
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        case (long)StockType.Other: // Contact Lens Lens Care
                            stb = (from i in db.ITEMS
                                   join b in db.ITEMS_BRANCH on i.ID equals b.ITEMSID
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = b.QOH ?? 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        case (long)StockType.Solution: // Contact Lens Solution
                            stb = (from i in db.SOLUTIONS
                                   join b in db.SOLUTIONS_BRANCH on i.ID equals b.SOLUTIONSID
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = b.QOH ?? 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        case (long)StockType.SpectacleFrame: // Frame
                            stb = (from i in db.SPECFRAMEs
                                   join b in db.SPECFRAME_BRANCH on i.ID equals b.SPECFRAMEID
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = b.QOH ?? 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        case (long)StockType.SpectacleLens: // Spectacle Lens
                            stb = (from i in db.SPECLENSES
                                   join b in db.SPECLENSES_BRANCH on i.ID equals b.SPECLENSESID
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = b.QOH ?? 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        case (long)StockType.SpectacleLensAddon: // Spectacle Lens Addon
                            // As for tints, the branch rows keep no quantity on hand.
                            stb = (from i in db.SPECTACLELENS_ADDON
                                   join b in db.SPECTACLELENS_ADDON_BRANCH on i.ID equals (b.SPECTACLELENS_ADDONID ?? 0L)
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        // Like the other tint table, the branch rows carry a nullable id and no
                        // quantity, so a null id joins as 0 and Qty is fixed at 0.
                        case (long)StockType.SpectacleLensTint: // Spectacle Lens Tint
                            stb = (from i in db.SPECTACLELENS_TINT
                                   join b in db.SPECTACLELENS_TINT_BRANCH on i.ID equals (b.SPECTACLELENS_TINTID ?? 0L)
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                        // Same pattern as the other stocked tables: join on the non-null id and
                        // take QOH, defaulting to 0.
                        case (long)StockType.Sunglass: // Sunglasses (without Lenses)
                            stb = (from i in db.SUNGLASSes
                                   join b in db.SUNGLASS_BRANCH on i.ID equals b.SUNGLASSID
                                   where i.ID.Equals(model.STOCK_ID) && b.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)
                                   select new StockItemBranch {
                                       Barcode = i.BARCODE,
                                       Description = i.DESCRIPTION,
                                       Qty = b.QOH ?? 0L
                                   }).FirstOrDefault();
                            if (stb == null) resourceIsFound = false;
                            break;
                    }
                    // Code 810 means the item id exists in no branch row for the given branch.
                    // Post reports this through the thrown error.
                    if (!resourceIsFound) {
                        error = new ErrorMessageLocal { 
                            Code = "810", 
                            Message = "The STOCK_ID cannot be found for the given BRANCH_IDENTIFIER!" 
                        };
                        isValid = false;
                    }
                    else isValid = true;
                }
            }

        // Reached both by the goto above and by normal fall-through, so every path returns the
        // isValid value set on it.
        Exit:
            return isValid;
        }

        /// <summary>
        /// New rows record the current user and add date, with the edit fields left null. The
        /// barcode, description and quantity come from the stb lookup rather than the request, and
        /// the new entry starts with INCLUDE set to true.
        /// </summary>
        private void Transfer(BarcodeQueueItemModel barcodeQueueModel, BARCODE_QUEUE barcodeQueue) {
            barcodeQueue.DATE_ADDED = GetLanlazoAddEditDate();
            barcodeQueue.USER_ADDED = Username;
            barcodeQueue.USER_EDITED = null;
            barcodeQueue.DATE_EDITED = null;
            barcodeQueue.BARCODE = stb.Barcode;
            barcodeQueue.BRANCH_IDENTIFIER = barcodeQueueModel.BRANCH_IDENTIFIER;
            barcodeQueue.DESCRIPTION = stb.Description;
            barcodeQueue.INCLUDE = true;
            barcodeQueue.STOCK_ID = barcodeQueueModel.STOCK_ID;
            // Convert.ToInt32 throws OverflowException for a value outside the Int32 range. Values
            // that passed validation are the enum-backed stock type codes matched above.
            barcodeQueue.STOCK_TYPE = Convert.ToInt32(barcodeQueueModel.STOCK_TYPE);
            // Stores the quantity on hand at the moment of queuing. Later stock changes do not
            // update this row.
            barcodeQueue.QTY = stb.Qty;
        }

        /// <summary>
        /// Checks whether a BARCODE_QUEUE row with this ID exists.
        /// </summary>
        internal override Boolean ResourceExists(long key) {
            return db.BARCODE_QUEUE.Any(e => e.ID.Equals(key));
        }

        /// <summary>
        /// The record must be a BARCODE_QUEUE. Any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        internal override long GetRecordId(Object record) {
            return ((BARCODE_QUEUE)record).ID;
        }
    }
}
