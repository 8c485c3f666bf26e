/*
 * Integration tests for stock arrivals, supplier returns and purchase orders. `AddStock` gives
 * each test its own supplier and one item of every stock type, which keeps the tests' rows apart.
 * `Arrival` and `Return` build the request bodies that are posted through `Api.Send`. After each
 * request the tests read quantities, costs, audit rows and history lines back through `Api.Db()`.
 * The refusal tests also check that a rejected request leaves no row and no quantity change
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    public class InventoryTests
    {
        /// <summary>A new supplier with one stock item of every stock type, each with a MAIN row
        /// (inventory tracked, QOH 4, cost 1.00); gives the supplier and the item ID per stock type.</summary>
        private static (string Supplier, Dictionary<int, long> Ids) AddStock()
        {
            // A random eight-character suffix makes the supplier identifier, and every barcode
            // built from it, unique for each call.
            var supplier = "INV9-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            using (var db = Api.Db())
            {
                db.SUPPLIERs.Add(new SUPPLIER { IDENTIFIER = supplier, NAME = "Supplier " + supplier });
                // Each item is tied to the supplier, with `IS_GST` set, and has one MAIN branch
                // row at quantity on hand 4 and cost 1.00.
                var frame = new SPECFRAME { BARCODE = supplier + "-2", DESCRIPTION = "Frame", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                frame.SPECFRAME_BRANCH.Add(new SPECFRAME_BRANCH { BRANCH_IDENTIFIER = "MAIN", INVENTORY = true, QOH = 4, COSTEX = 1 });
                var sun = new SUNGLASS { BARCODE = supplier + "-3", DESCRIPTION = "Sunglass", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                sun.SUNGLASS_BRANCH.Add(new SUNGLASS_BRANCH { BRANCH_IDENTIFIER = "MAIN", INVENTORY = true, QOH = 4, COSTEX = 1 });
                var lens = new SPECLENS { BARCODE = supplier + "-4", DESCRIPTION = "Lens", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                lens.SPECLENSES_BRANCH.Add(new SPECLENSES_BRANCH { BRANCH_IDENTIFIER = "MAIN", INVENTORY = true, QOH = 4, COSTEX = 1 });
                var contact = new CONTACTLENS { BARCODE = supplier + "-5", DESCRIPTION = "Contact lens", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                contact.CONTACTLENSES_BRANCH.Add(new CONTACTLENSES_BRANCH { BRANCH_IDENTIFIER = "MAIN", INVENTORY = true, QOH = 4, COSTEX = 1 });
                var solution = new SOLUTION { BARCODE = supplier + "-6", DESCRIPTION = "Solution", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                solution.SOLUTIONS_BRANCH.Add(new SOLUTIONS_BRANCH { BRANCH_IDENTIFIER = "MAIN", INVENTORY = true, QOH = 4, COSTEX = 1 });
                var other = new ITEM { BARCODE = supplier + "-7", DESCRIPTION = "Other item", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                other.ITEMS_BRANCH.Add(new ITEMS_BRANCH { BRANCH_IDENTIFIER = "MAIN", INVENTORY = true, QOH = 4, COSTEX = 1 });
                var addon = new SPECTACLELENS_ADDON { BARCODE = supplier + "-8", DESCRIPTION = "Add-on", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                // The add-on, spectacle tint and contact tint branch rows carry only a cost, with
                // no inventory flag and no quantity on hand.
                addon.SPECTACLELENS_ADDON_BRANCH.Add(new SPECTACLELENS_ADDON_BRANCH { BRANCH_IDENTIFIER = "MAIN", COSTEX = 1 });
                var tint = new SPECTACLELENS_TINT { BARCODE = supplier + "-9", DESCRIPTION = "Tint", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                tint.SPECTACLELENS_TINT_BRANCH.Add(new SPECTACLELENS_TINT_BRANCH { BRANCH_IDENTIFIER = "MAIN", COSTEX = 1 });
                var contactTint = new CONTACTLENS_TINT { BARCODE = supplier + "-10", DESCRIPTION = "Contact lens tint", SUPPLIER_IDENTIFIER = supplier, IS_GST = true };
                contactTint.CONTACTLENS_TINT_BRANCH.Add(new CONTACTLENS_TINT_BRANCH { BRANCH_IDENTIFIER = "MAIN", COSTEX = 1 });
                db.SPECFRAMEs.Add(frame); db.SUNGLASSes.Add(sun); db.SPECLENSES.Add(lens);
                db.CONTACTLENSES.Add(contact); db.SOLUTIONS.Add(solution); db.ITEMS.Add(other);
                db.SPECTACLELENS_ADDON.Add(addon); db.SPECTACLELENS_TINT.Add(tint); db.CONTACTLENS_TINT.Add(contactTint);
                // Saving assigns the item IDs that the dictionary below reads, so the save must
                // come before the return.
                db.SaveChanges();
                // The keys are the stock type IDs 2 to 10, which the tests send back as
                // `STOCK_TYPE_ID`.
                return (supplier, new Dictionary<int, long>
                {
                    [2] = frame.ID, [3] = sun.ID, [4] = lens.ID, [5] = contact.ID, [6] = solution.ID,
                    [7] = other.ID, [8] = addon.ID, [9] = tint.ID, [10] = contactTint.ID
                });
            }
        }

        private static object Arrival(string supplier, object items, string branch = "MAIN", long? purchaseOrderId = null)
        {
            // The invoice number derives from the supplier, so arrival history lines can be
            // matched per test. Freight is 10.00 before tax.
            return new { INVOICE_NUMBER = "INV-" + supplier, ARRIVAL_TYPE = 1, BRANCH_IDENTIFIER = branch, SUPPLIER_IDENTIFIER = supplier,
                PURCH_ORDER_ID = purchaseOrderId, FREIGHT_EXGST = 10m, ITEMS = items };
        }

        private static object Return(string supplier, long otherItemId, int returnType = 1)
        {
            // Every return sends 3 units of the "other" item, which has stock type 7.
            return new { RETURN_TYPE_ID = returnType, BRANCH_IDENTIFIER = "MAIN", SUPPLIER_IDENTIFIER = supplier,
                ITEMS = new[] { new { ID = otherItemId, STOCK_TYPE_ID = 7, QTY = 3 } } };
        }

        [Fact]
        public void ArrivalOfEveryStockTypeRaisesQohAndSetsBranchCostsAndListPrice()
        {
            var (supplier, ids) = AddStock();
            // Each of the 9 lines is 3 units at a list price of 20.00 with 10% off.
            var items = ids.Select(i => new { ID = i.Value, STOCK_TYPE_ID = i.Key, QTY = 3, LIST_PRICEEX = 20m, DISCOUNT_PERCENT = 10m }).ToArray();
            var id = (long) Api.Send("POST", "InventoryArrival", Arrival(supplier, items)).Expect(201)["ID"];

            using (var db = Api.Db())
            {
                var arrival = db.STOCK_ARRIVAL.Find(id);
                Assert.Equal(supplier, arrival.SUPPLIER_IDENTIFIER);
                // The total is the 9 lines at 54.00 net plus 5.40 tax each, plus freight of 10.00
                // and its 1.00 tax: 486 + 48.6 + 11 = 545.60.
                Assert.Equal(9, arrival.STOCK_ARRIVAL_ITEMS.Count);
                // 9 lines of 60.00 less 6.00 discount, taxed at 10%, and freight 10.00 + 1.00 tax.
                Assert.Equal(9 * 54m + 10m + 9 * 5.4m + 1m, arrival.TOTAL);

                // Each tracked item goes from 4 on hand to 4 + 3 = 7.
                Assert.Equal(7, db.SPECFRAMEs.Find(ids[2]).SPECFRAME_BRANCH.Single().QOH);
                Assert.Equal(7, db.SUNGLASSes.Find(ids[3]).SUNGLASS_BRANCH.Single().QOH);
                Assert.Equal(7, db.SPECLENSES.Find(ids[4]).SPECLENSES_BRANCH.Single().QOH);
                Assert.Equal(7, db.CONTACTLENSES.Find(ids[5]).CONTACTLENSES_BRANCH.Single().QOH);
                Assert.Equal(7, db.SOLUTIONS.Find(ids[6]).SOLUTIONS_BRANCH.Single().QOH);
                var other = db.ITEMS.Find(ids[7]).ITEMS_BRANCH.Single();
                Assert.Equal(7, other.QOH);
                // The new branch cost is the discounted unit price, 20 × 0.9 = 18.00, and 18 × 1.1
                // = 19.80 with tax.
                Assert.Equal(18m, other.COSTEX);
                Assert.Equal(19.8m, other.COSTINC);
                Assert.Equal(20m, other.LISTPRICEEX);
                // Types without a quantity still take the new cost of 18.00.
                Assert.Equal(18m, db.SPECTACLELENS_ADDON.Find(ids[8]).SPECTACLELENS_ADDON_BRANCH.Single().COSTEX);
                Assert.Equal(18m, db.SPECTACLELENS_TINT.Find(ids[9]).SPECTACLELENS_TINT_BRANCH.Single().COSTEX);
                Assert.Equal(18m, db.CONTACTLENS_TINT.Find(ids[10]).CONTACTLENS_TINT_BRANCH.Single().COSTEX);

                // Only the six types 2 to 7 have inventory tracked, so six audit rows record 4 →
                // 7. The add-on and the two tint types write none.
                Assert.Equal(6, db.QOH_AUDIT.Count(a => a.SUPPLIER_IDENTIFIER == supplier && a.PRE_QOH == 4 && a.POST_QOH == 7 && a.TYPE == 16));
                var history = db.STOCK_TRANSACTIONS.Where(t => t.LOCATION == "Inventory Arrival" && t.LOCATION_ID == id).ToList();
                // Every one of the 9 lines gets an arrival history row with the quantity and the
                // invoice number.
                Assert.Equal(9, history.Count(t => t.DESCRIPTION == "3 units arrived on Invoice INV-" + supplier));
                // The list price had no earlier value, so its history text shows an empty old
                // value.
                Assert.Contains(history, t => t.DESCRIPTION == "List Price (Ex-Tax) changed from '' to '$20.00'" && t.STOCKID == ids[7]);
            }
        }

        [Fact]
        public void ReturnLowersQohWithAuditAndHistory()
        {
            var (supplier, ids) = AddStock();
            // The return posts 3 units of the item that has 4 on hand at cost 1.00.
            var id = (long) Api.Send("POST", "InventoryReturn", Return(supplier, ids[7])).Expect(201)["ID"];

            using (var db = Api.Db())
            {
                var stockReturn = db.STOCK_RETURN.Find(id);
                Assert.Equal(1, stockReturn.RETURN_TYPE);
                var line = stockReturn.STOCK_RETURN_ITEMS.Single();
                Assert.Equal(3, line.QTY);
                // The extended cost is 3 units × 1.00 = 3.00, and the quantity on hand falls to 4
                // − 3 = 1.
                Assert.Equal(3m, line.EXTENDEDEX);
                Assert.Equal(1, db.ITEMS.Find(ids[7]).ITEMS_BRANCH.Single().QOH);
                // Exactly one audit row and one history line record the return. The history text
                // names the return's own ID as the credit.
                Assert.Single(db.QOH_AUDIT.Where(a => a.SUPPLIER_IDENTIFIER == supplier && a.PRE_QOH == 4 && a.POST_QOH == 1));
                Assert.Single(db.STOCK_TRANSACTIONS.Where(t => t.LOCATION == "Inventory Return" && t.LOCATION_ID == id &&
                    t.DESCRIPTION == "3 units returned on Credit " + id));
            }
        }

        [Fact]
        public void ReturnTypeOutsideItsListIsRefused()
        {
            var (supplier, ids) = AddStock();
            // 5 is a stock type but no return type.
            Assert.Equal("202", (string) Api.Send("POST", "InventoryReturn", Return(supplier, ids[7], 5)).Expect(400)["error"]["code"]);
            // A return type of 0 is refused too.
            Api.Send("POST", "InventoryReturn", Return(supplier, ids[7], 0)).Expect(400);
            using (var db = Api.Db())
            {
                // A refused return stores no return row and leaves the quantity at 4.
                Assert.False(db.STOCK_RETURN.Any(r => r.SUPPLIER_IDENTIFIER == supplier));
                Assert.Equal(4, db.ITEMS.Find(ids[7]).ITEMS_BRANCH.Single().QOH);
            }
        }

        [Fact]
        public void ReturnNeedsInventoryReturnsNotArrivalsInTheAccessList()
        {
            var (supplier, ids) = AddStock();
            // The user's only access-list row is resource code 021.
            Api.AddApiUser("ARRIVALS9", "pw", true, new API_ACCESS_LIST { RESOURCE_CODE = "021", SET_READ = true, SET_CREATE = true, SET_UPDATE = true });
            var client = Api.Client("ARRIVALS9", "pw");
            // The return is refused with 401 and code 103.
            Assert.Equal("103", (string) Api.Send("POST", "InventoryReturn", Return(supplier, ids[7]), client).Expect(401)["error"]["code"]);
            // The same user may post an arrival.
            Api.Send("POST", "InventoryArrival", Arrival(supplier, new[] { new { ID = ids[7], STOCK_TYPE_ID = 7, QTY = 1 } }), client).Expect(201);
        }

        [Fact]
        public void PurchaseOrderWithBlankIdentifierTakesItsIdAndItsStatusCanBePatched()
        {
            var (supplier, ids) = AddStock();
            // The body has no `IDENTIFIER`, so the order is numbered by its own ID.
            var body = new { BRANCH_IDENTIFIER = "MAIN", SUPPLIER_IDENTIFIER = supplier,
                ITEMS = new[] { new { STOCK_ITEM_ID = ids[2], STOCK_TYPE_ID = 2, QTY = 3, LIST_PRICEEX = 100m, DISCOUNT_PERCENT = 10m } } };
            var id = (long) Api.Send("POST", "PurchaseOrder", body).Expect(201)["ID"];

            using (var db = Api.Db())
            {
                var order = db.PURCHASE_ORDER.Find(id);
                // A new order is stored with status `P` and with the supplier's name copied onto
                // it.
                Assert.Equal(id.ToString(), order.IDENTIFIER);
                Assert.Equal("P", order.PURCHASE_ORDER_STATUS);
                Assert.Equal("Supplier " + supplier, order.SUPPLIER_NAME);
                // One line of 3 × 100.00 less 10% gives 270.00, both for the line and for the
                // order.
                Assert.Equal(270m, order.TOTAL);
                Assert.Equal(270m, order.PURCHASE_ORDER_ITEMS.Single().EXTENDEDEX);
            }

            // A PATCH changes only the status. `COMMENTS` in the same body is not stored, as the
            // null check below shows.
            Assert.Equal(id, (long) Api.Send("PATCH", $"PurchaseOrder({id})", new { PURCHASE_ORDER_STATUS = "O", COMMENTS = "ignored" }).Expect(202)["ID"]);
            // An unknown status letter is refused, and an unknown order ID answers 404.
            Api.Send("PATCH", $"PurchaseOrder({id})", new { PURCHASE_ORDER_STATUS = "Z" }).Expect(400);
            Api.Send("PATCH", "PurchaseOrder(99999999)", new { PURCHASE_ORDER_STATUS = "O" }).Expect(404);
            using (var db = Api.Db())
            {
                var order = db.PURCHASE_ORDER.Find(id);
                Assert.Equal("O", order.PURCHASE_ORDER_STATUS);
                Assert.Null(order.COMMENTS);
            }

            // A given identifier is kept (upper-cased) and may not be used twice.
            var named = new { IDENTIFIER = " po-" + supplier, BRANCH_IDENTIFIER = "MAIN", SUPPLIER_IDENTIFIER = supplier, body.ITEMS };
            // The stored identifier has the leading space removed as well as being upper-cased.
            id = (long) Api.Send("POST", "PurchaseOrder", named).Expect(201)["ID"];
            using (var db = Api.Db())
                Assert.Equal("PO-" + supplier, db.PURCHASE_ORDER.Find(id).IDENTIFIER);
            // Posting the same body again collides with that identifier and is refused.
            Api.Send("POST", "PurchaseOrder", named).Expect(400);
        }

        [Fact]
        public void UnknownSupplierBranchOrPurchaseOrderIsRefused()
        {
            var (supplier, ids) = AddStock();
            var items = new[] { new { ID = ids[7], STOCK_TYPE_ID = 7, QTY = 1 } };
            // An unknown supplier, an unknown branch and an unknown purchase order are each
            // refused on an arrival. The purchase order error message names `PURCH_ORDER_NUM`.
            Api.Send("POST", "InventoryArrival", Arrival("NO-SUCH-SUPPLIER", items)).Expect(400);
            Api.Send("POST", "InventoryArrival", Arrival(supplier, items, "NOWHERE")).Expect(400);
            Assert.Contains("PURCH_ORDER_NUM", (string) Api.Send("POST", "InventoryArrival", Arrival(supplier, items, purchaseOrderId: 99999999)).Expect(400)["error"]["message"]);
            Api.Send("POST", "InventoryReturn", Return("NO-SUCH-SUPPLIER", ids[7])).Expect(400);
            Api.Send("POST", "PurchaseOrder", new { BRANCH_IDENTIFIER = "NOWHERE", SUPPLIER_IDENTIFIER = supplier,
                ITEMS = new[] { new { STOCK_ITEM_ID = ids[7], STOCK_TYPE_ID = 7, QTY = 1 } } }).Expect(400);
            // An item of another supplier is not found for the given supplier.
            Api.Send("POST", "PurchaseOrder", new { BRANCH_IDENTIFIER = "MAIN", SUPPLIER_IDENTIFIER = "OPTISUP",
                ITEMS = new[] { new { STOCK_ITEM_ID = ids[7], STOCK_TYPE_ID = 7, QTY = 1 } } }).Expect(400);
            using (var db = Api.Db())
            {
                // None of the refused arrivals stored a row or changed the item's quantity on
                // hand.
                Assert.False(db.STOCK_ARRIVAL.Any(a => a.SUPPLIER_IDENTIFIER == supplier));
                Assert.Equal(4, db.ITEMS.Find(ids[7]).ITEMS_BRANCH.Single().QOH);
            }
        }
    }
}
