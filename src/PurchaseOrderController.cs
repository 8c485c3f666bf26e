/*
 * Creates purchase orders and changes their status through OData endpoints. Post first calls
 * ModelIsValidAsync, which looks up the supplier name and builds the list of stock items into the
 * SupplierName and Items properties. Transfer then reads those properties to fill the entity and
 * its item rows, so validation must run before Transfer on the same controller instance. The
 * insert runs inside a database transaction, and a second save gives the order an identifier taken
 * from its generated ID when none was supplied. Patch applies only a validated status change to an
 * existing record, after a lock check.
 */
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
using Microsoft.AspNet.OData;

namespace SolneLia.Controllers
{
    public class PurchaseOrderController : StockItemBaseODataController
    {
        /// <summary>
        /// Set by ModelIsValidAsync from the supplier lookup and copied by Transfer into
        /// SUPPLIER_NAME; it stays null until validation has run.
        /// </summary>
        private string SupplierName { get; set; }

        /// <summary>
        /// Holds one stock item per model item, built during validation with the request's
        /// quantity, price and discount laid over it; Transfer turns each entry into an order line.
        /// </summary>
        private List<StockItem> Items { get; set; }


        public async Task<IHttpActionResult> Post(PurchaseOrderModel model)
        {
            AuthenticateUser(ApiResource.PurchaseOrders);
            // On failure, the error field left by the failing check supplies the code and message.
            if (!await ModelIsValidAsync(model).ConfigureAwait(false))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            var purchaseOrder = new PURCHASE_ORDER();
            // Transfer depends on SupplierName and Items, which the validation call above has just
            // filled.
            Transfer(model, purchaseOrder);

            using (var dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    db.PURCHASE_ORDER.Add(purchaseOrder);
                    // The first save is needed so that the database assigns ID before it can be
                    // used as a fallback identifier.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // Set the Purchase Order Identifier after it was added to the database.
                    if (string.IsNullOrEmpty(purchaseOrder.IDENTIFIER))
                    {
                        // For example, an order saved with ID 1500 and no identifier gets
                        // IDENTIFIER "1500"; both saves share the transaction, so they are
                        // committed or rolled back together.
                        purchaseOrder.IDENTIFIER = purchaseOrder.ID.ToString();
                        await db.SaveChangesAsync().ConfigureAwait(false);
                    }

                    dbTransaction.Commit();
                }
                catch (DbEntityValidationException ex)
                {
                    // Entity validation failures are caught ahead of the general handler so their
                    // validation details go into the error. Neither handler rethrows, and the
                    // response is still built from the order ID below.
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                    dbTransaction.Rollback();
                }
                catch (Exception ex)
                {
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                    dbTransaction.Rollback();
                }
            }

            return GetActionResult(purchaseOrder.ID);
        }

        /// <summary>
        /// Only PURCHASE_ORDER_STATUS is taken from the delta; any other changed property is
        /// ignored. An unknown key returns 404.
        /// </summary>
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<PurchaseOrderModel> delta)
        {
            AuthenticateUser(ApiResource.PurchaseOrders, Common.Utils.Http.HttpMethodType.PATCH);
            if (RequestIsInvalid(delta))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            var purchaseOrder = await db.PURCHASE_ORDER.FindAsync(key).ConfigureAwait(false);
            if (purchaseOrder == null)
                return NotFound();

            await CheckRecordIsLockedAsync("PURCHASE_ORDER", key).ConfigureAwait(false);

            var model = new PurchaseOrderModel();
            // The delta is applied to a fresh model, so properties the client did not send keep
            // their defaults, and an empty status means no change.
            delta.Patch(model);

            // Only allowing changing the status for now
            if (!string.IsNullOrWhiteSpace(model.PURCHASE_ORDER_STATUS))
            {
                using (var src = new StaticReferenceCodeController())
                {
                    // The status must match a code returned by GetPurchaseOrderStatuses, otherwise
                    // the request fails with 400.
                    if (ValueIsNotFound("PURCHASE_ORDER_STATUS", model.PURCHASE_ORDER_STATUS, src.GetPurchaseOrderStatuses(model.PURCHASE_ORDER_STATUS).Any()))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    purchaseOrder.DATE_EDITED = GetLanlazoAddEditDate();
                    purchaseOrder.USER_EDITED = Username;
                    purchaseOrder.PURCHASE_ORDER_STATUS = model.PURCHASE_ORDER_STATUS;
                }
            }

            // Saving still happens when no status was sent, with the entity unchanged.
            return await SaveChangesAsync(key, purchaseOrder, Common.Utils.Http.HttpMethodType.PATCH).ConfigureAwait(false);
        }


        /// <summary>
        /// Runs the checks in order and returns false at the first failure. Post then reports the
        /// error field, which the explicit code 820 case sets directly. As side effects it
        /// normalises IDENTIFIER and fills SupplierName and Items. Post passes no
        /// changedPropertyNames.
        /// </summary>
        private async Task<bool> ModelIsValidAsync(PurchaseOrderModel model, IEnumerable<string> changedPropertyNames = null)
        {
            if (RequestIsInvalid(model))
                return false;

            // The identifier is normalised before both the uniqueness check and storage, so "
            // po-12 " becomes "PO-12".
            model.IDENTIFIER = model.IDENTIFIER?.Trim().ToUpper();
            if (!string.IsNullOrWhiteSpace(model.IDENTIFIER))
            {
                if (ValueExists("IDENTIFIER", db.PURCHASE_ORDER.Any(p => p.IDENTIFIER.Equals(model.IDENTIFIER)), changedPropertyNames))
                    return false;
            }

            if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER))
                return false;
            if (ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(p => p.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))))
                return false;


            if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER))
                return false;
            // A single query both proves the supplier exists and captures its name. A supplier
            // whose name is empty is therefore reported as not found.
            SupplierName = db.SUPPLIERs.Where(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)).FirstOrDefault()?.NAME;
            if (ValueIsNotFound("SUPPLIER_IDENTIFIER", !string.IsNullOrEmpty(SupplierName), changedPropertyNames))
                return false;

            if (!string.IsNullOrWhiteSpace(model.PURCHASE_ORDER_STATUS))
            {
                using (var src = new StaticReferenceCodeController())
                {
                    if (ValueIsNotFound("PURCHASE_ORDER_STATUS", model.PURCHASE_ORDER_STATUS, src.GetPurchaseOrderStatuses(model.PURCHASE_ORDER_STATUS).Any()))
                        return false;
                }
            }

            // A null or -1 order ID skips the lookup; any other value must match an existing
            // spectacle order.
            if (model.SPECTACLE_LENS_ORDER_ID != null && !model.SPECTACLE_LENS_ORDER_ID.Value.Equals(-1L) &&
                ValueIsNotFound("SPECTACLE_LENS_ORDER_ID", await db.SPECTACLE_ORDERS.FindAsync(model.SPECTACLE_LENS_ORDER_ID.Value).ConfigureAwait(false) != null, changedPropertyNames))
                return false;


            // An order needs at least one item; a null or empty list fails with code 820.
            if (model.ITEMS == null || !model.ITEMS.Any())
            {
                error = new ErrorMessageLocal() { Code = "820", Message = "At least one ITEM needs to be included in the Purchase Order!" };
                return false;
            }

            // Items is rebuilt on every validation, so entries from an earlier call cannot carry
            // over.
            Items = new List<StockItem>();
            foreach (PurchaseOrderItemsModel poi in model.ITEMS)
            {
                if (ValueIsMissing("ITEMS.STOCK_TYPE_ID", poi.STOCK_TYPE_ID, changedPropertyNames))
                    return false;
                using (var src = new StaticReferenceIdController())
                {
                    if (ValueIsNotFound("ITEMS.STOCK_TYPE_ID", poi.STOCK_TYPE_ID, src.GetStockTypes(poi.STOCK_TYPE_ID).Any()))
                        return false;
                }

                if (ValueIsMissing("ITEMS.STOCK_ITEM_ID", poi.STOCK_ITEM_ID, changedPropertyNames))
                    return false;
                // The lookup is keyed by stock ID, stock type, supplier and branch; null means the
                // item is not available from that supplier.
                var stockItem = GetStockItem(poi.STOCK_ITEM_ID, poi.STOCK_TYPE_ID, model.SUPPLIER_IDENTIFIER, model.BRANCH_IDENTIFIER);
                if (ValueIsNotFound("ITEMS.STOCK_ITEM_ID", poi.STOCK_ITEM_ID, stockItem != null, "for the given supplier"))
                    return false;

                if (ValueIsMissing("ITEMS.QTY", poi.QTY, changedPropertyNames))
                    return false;
                // Quantity must be positive, so 0 is rejected. Price and discount may be zero but
                // not negative, and when they are omitted their checks are skipped.
                if (ValueIsNotAllowed("ITEMS.QTY", poi.QTY, poi.QTY > 0))
                    return false;
                if (poi.LIST_PRICEEX != null && ValueIsNotAllowed("ITEMS.LIST_PRICEEX", poi.LIST_PRICEEX, poi.LIST_PRICEEX >= 0))
                    return false;
                if (poi.DISCOUNT_PERCENT != null && ValueIsNotAllowed("ITEMS.DISCOUNT_PERCENT", poi.DISCOUNT_PERCENT, poi.DISCOUNT_PERCENT >= 0))
                    return false;

                stockItem.ItemComment = poi.ITEM_COMMENT;
                stockItem.DateRequired = poi.DATE_REQUIRED;
                stockItem.Qty = poi.QTY.GetValueOrDefault();
                // When the request omits a list price, the stock item's own price is kept.
                stockItem.ListPriceEx = poi.LIST_PRICEEX ?? stockItem.ListPriceEx;
                // An omitted discount becomes 0; a value such as 7.126 is stored as 7.13.
                stockItem.DiscountPercent = Math.Round(poi.DISCOUNT_PERCENT.GetValueOrDefault(), 2);
                Items.Add(stockItem);
            }

            return true;
        }

        /// <summary>
        /// Fills a new order as freshly added, with no edit user or date, and builds its lines and
        /// total from Items.
        /// </summary>
        private void Transfer(PurchaseOrderModel purchaseOrderModel, PURCHASE_ORDER purchaseOrder)
        {
            purchaseOrder.DATE_ADDED = GetLanlazoAddEditDate();
            purchaseOrder.USER_ADDED = Username;
            purchaseOrder.USER_EDITED = null;
            purchaseOrder.DATE_EDITED = null;

            purchaseOrder.BRANCH_IDENTIFIER_INVOICE = purchaseOrderModel.BRANCH_IDENTIFIER;
            purchaseOrder.BRANCH_ABN_INVOICE = purchaseOrderModel.ABN_INVOICE;
            purchaseOrder.BRANCH_ADDRESS_DELIVERY = purchaseOrderModel.ADDRESS_DELIVERY;
            purchaseOrder.BRANCH_ADDRESS_INVOICE = purchaseOrderModel.ADDRESS_INVOICE;
            purchaseOrder.BRANCH_NAME_DELIVERY = purchaseOrderModel.NAME_DELIVERY;
            purchaseOrder.BRANCH_NAME_INVOICE = purchaseOrderModel.NAME_INVOICE;
            purchaseOrder.BRANCH_POSTCODE_DELIVERY = purchaseOrderModel.POSTCODE_DELIVERY;
            purchaseOrder.BRANCH_POSTCODE_INVOICE = purchaseOrderModel.POSTCODE_INVOICE;
            purchaseOrder.BRANCH_STATE_DELIVERY = purchaseOrderModel.STATE_DELIVERY;
            purchaseOrder.BRANCH_STATE_INVOICE = purchaseOrderModel.STATE_INVOICE;
            purchaseOrder.BRANCH_SUBURB_DELIVERY = purchaseOrderModel.SUBURB_DELIVERY;
            purchaseOrder.BRANCH_SUBURB_INVOICE = purchaseOrderModel.SUBURB_INVOICE;
            purchaseOrder.COMMENTS = purchaseOrderModel.COMMENTS;
            purchaseOrder.IDENTIFIER = purchaseOrderModel.IDENTIFIER;
            // Only the date part is kept; an omitted date stays null.
            purchaseOrder.ORDERED_DATE = purchaseOrderModel.ORDERED_DATE?.Date;
            purchaseOrder.ORDERID = purchaseOrderModel.SPECTACLE_LENS_ORDER_ID;
            if (purchaseOrderModel.SPECTACLE_LENS_ORDER_ID.HasValue)
                purchaseOrder.ORDER_TYPE = 1;
            // The purchase date defaults to today, with the time stripped.
            purchaseOrder.PURCHASE_DATE = (purchaseOrderModel.PURCHASE_DATE.HasValue ? (DateTime)purchaseOrderModel.PURCHASE_DATE : DateTime.Today).Date;
            // The status defaults to "P" when it is blank.
            purchaseOrder.PURCHASE_ORDER_STATUS = string.IsNullOrWhiteSpace(purchaseOrderModel.PURCHASE_ORDER_STATUS) ? "P" : purchaseOrderModel.PURCHASE_ORDER_STATUS;
            purchaseOrder.REFERENCE = purchaseOrderModel.REFERENCE;
            purchaseOrder.SUPPLIER_IDENTIFIER = purchaseOrderModel.SUPPLIER_IDENTIFIER;
            purchaseOrder.SUPPLIER_NAME = SupplierName;
            // The total starts at 0 and each line's extended amount is added to it below.
            purchaseOrder.TOTAL = 0;
            purchaseOrder.EQ_GENER = false;
            purchaseOrder.EQ_STAFF_JOB = false;
            purchaseOrder.EQ_EBP = false;

            if (Items != null)
            {
                foreach (var item in Items)
                {
                    // Extended = (price − price × discount / 100) × qty. For example, price 20,
                    // discount 10 and qty 3 give (20 − 2) × 3 = 54. The formatted value is both
                    // stored on the line and added to TOTAL, so the total equals the sum of the
                    // stored line amounts.
                    var extended = FormatItemValue((item.ListPriceEx - (item.ListPriceEx * (item.DiscountPercent / 100))) * item.Qty);
                    purchaseOrder.PURCHASE_ORDER_ITEMS.Add(new PURCHASE_ORDER_ITEMS()
                    {
                        BARCODE = item.Barcode,
                        DATE_ADDED = purchaseOrder.DATE_ADDED,
                        DATE_EDITED = purchaseOrder.DATE_EDITED,
                        DATE_REQUIRED = item.DateRequired,
                        DESCRIPTION = item.Description,
                        DISCOUNT_PERCENT = item.DiscountPercent,
                        ITEM_COMMENT = item.ItemComment,
                        LIST_PRICEEX = Common.Utils.Formats.FormatDecimal(item.ListPriceEx, 2),
                        EXTENDEDEX = extended,
                        QTY = item.Qty,
                        STOCK_TYPE = (int)item.StockType,
                        STOCK_ID = item.StockId,
                        SUPPLIER_STOCK_CODE = item.SupplierStockCode,
                    });

                    purchaseOrder.TOTAL += extended;
                }
            }
        }

        /// <summary>
        /// Existence is checked by numeric ID, not by IDENTIFIER.
        /// </summary>
        internal override bool ResourceExists(long key) => db.PURCHASE_ORDER.Any(e => e.ID.Equals(key));

        /// <summary>
        /// The record passed in must be a PURCHASE_ORDER, or the cast throws.
        /// </summary>
        internal override long GetRecordId(object record) => ((PURCHASE_ORDER)record).ID;
    }
}
