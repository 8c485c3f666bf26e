/*
 * Tests for stock items over the API. Each test creates items with POST through Post, edits them
 * by PUT or PATCH, and reads the stored rows through Api.Db. The reads check the normalised
 * barcode, the STOCK_TYPE each set stores, the per-branch rows, and the STOCK_TRANSACTIONS and
 * QOH_AUDIT rows an edit writes. A BRANCH_INFO without BRANCH_IDENTIFIER fills a row for each of
 * the two seeded branches, while one that names a branch changes only that branch. Barcodes carry
 * a per-test prefix, because a barcode already taken by any stock item is refused. Tests that
 * insert rows by SQL remove them again in a finally block.
 */
using System.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    /// <summary>
    /// Stock items (frames, sunglasses, lenses, add-ons, tints, solutions, other items) and the
    /// barcode queue, over the demo rows (category FRAMES/LENSES/SUNDRIES, supplier
    /// STOCKSUP, brand ACME, lens add-on lookups 800 and 801) and the branches MAIN and EAST.
    /// </summary>
    public class StockItemsTests
    {
        /// <summary>
        /// Creation must answer 201; the new item's ID is read from the answer as a long.
        /// </summary>
        private static long Post(string set, object body)
        {
            return (long) Api.Send("POST", set, body).Expect(201)["ID"];
        }

        /// <summary>
        /// Builds a frame body with the required lookups filled in. A branchInfo argument replaces
        /// the default BRANCH_INFO as a whole, and the barcode queue and QOH tests rely on that
        /// default's QOH of 3.
        /// </summary>
        private static object Frame(string barcode, object branchInfo = null)
        {
            return new
            {
                BARCODE = barcode, DESCRIPTION = "Frame " + barcode, CATEGORY_IDENTIFIER = "FRAMES",
                SUPPLIER_IDENTIFIER = "STOCKSUP", BRAND_IDENTIFIER = "ACME", GENDER_CODE = "B", STATUS = "N",
                SIZE = 52.0, BRANCH_INFO = branchInfo ?? new { COSTINC = 45.16m, SELLINC = 99m, INVENTORY = true, QOH = 3 }
            };
        }

        /// <summary>
        /// Builds a body with only a category, a supplier and a BRANCH_INFO with QOH 4 and sell
        /// price 20, for sets that need no brand or gender.
        /// </summary>
        private static object Simple(string barcode, string category)
        {
            return new
            {
                BARCODE = barcode, DESCRIPTION = "Item " + barcode, CATEGORY_IDENTIFIER = category,
                SUPPLIER_IDENTIFIER = "STOCKSUP", BRANCH_INFO = new { SELLINC = 20m, INVENTORY = true, QOH = 4 }
            };
        }

        [Fact]
        public void SpectacleFramePostPutPatch()
        {
            // The barcode is sent in lower case with spaces around it.
            long id = Post("SpectacleFrame", Frame(" fr801a "));
            using (var db = Api.Db())
            {
                var frame = db.SPECFRAMEs.Find(id);
                // It is stored trimmed and upper-cased.
                Assert.Equal("FR801A", frame.BARCODE);
                Assert.Equal(2, frame.STOCK_TYPE);
                // BRANCH_INFO named no branch, so each of the two seeded branches got a row with
                // the same sell price.
                Assert.Equal(new[] { "EAST", "MAIN" }, frame.SPECFRAME_BRANCH.Select(b => b.BRANCH_IDENTIFIER).OrderBy(b => b));
                Assert.All(frame.SPECFRAME_BRANCH, b => Assert.Equal(99m, b.SELLINC));
                // Creation writes an Added transaction located at API, keyed by the stock ID and
                // STOCK_TYPE 2.
                Assert.Contains(db.STOCK_TRANSACTIONS.Where(t => t.STOCKID == id && t.STOCK_TYPE == 2).ToList(),
                    t => t.DESCRIPTION == "Item created" && t.TYPE == "Added" && t.LOCATION == "API");
            }
            // This PUT carries no BARCODE and no BRANCH_INFO and is still accepted.
            Assert.Equal(id, (long) Api.Send("PUT", $"SpectacleFrame({id})", new
            {
                DESCRIPTION = "Frame put", CATEGORY_IDENTIFIER = "FRAMES", SUPPLIER_IDENTIFIER = "STOCKSUP",
                GENDER_CODE = "M", STATUS = "C"
            }).Expect(202)["ID"]);
            // The PATCH sends only the colour; the checks below show that the PUT's description
            // and gender survive it.
            Api.Send("PATCH", $"SpectacleFrame({id})", new { COLOUR_CODE = "BLK" }).Expect(202);
            using (var db = Api.Db())
            {
                var frame = db.SPECFRAMEs.Find(id);
                Assert.Equal("Frame put", frame.DESCRIPTION);
                Assert.Equal("M", frame.GENDER_CODE);
                Assert.Equal("BLK", frame.COLOUR_CODE);
                // The transaction spells the gender codes out, so B changed to M is logged as Both
                // to Male.
                Assert.Contains(db.STOCK_TRANSACTIONS.Where(t => t.STOCKID == id && t.STOCK_TYPE == 2).ToList(),
                    t => t.DESCRIPTION == "Gender changed from 'Both' to 'Male'" && t.TYPE == "Modified");
            }
            // A PATCH of a missing item gives 404.
            Api.Send("PATCH", "SpectacleFrame(999999)", new { COLOUR_CODE = "BLK" }).Expect(404);
        }

        [Fact]
        public void PatchOfALockedRecordAnswers409()
        {
            long id = Post("SpectacleFrame", Frame("fr801lock"));
            // A row in STANDIN_LOCKS naming table SPECFRAME and this ID marks the frame as locked.
            using (var db = Api.Db())
                db.Database.ExecuteSqlCommand("INSERT INTO STANDIN_LOCKS (TABLE_NAME, RECORD_ID) VALUES (@p0, @p1)", "SPECFRAME", id);
            try
            {
                var json = Api.Send("PATCH", $"SpectacleFrame({id})", new { COLOUR_CODE = "RED" }).Expect(409);
                // A locked record gives 409 with code 300.
                Assert.Equal("300", (string) json["error"]["code"]);
            }
            finally
            {
                // The lock row is removed even when the check fails, so the frame does not stay
                // locked.
                using (var db = Api.Db())
                    db.Database.ExecuteSqlCommand("DELETE FROM STANDIN_LOCKS WHERE RECORD_ID = @p0", id);
            }
            // Once the lock is gone the same PATCH succeeds, which shows that the lock alone
            // caused the 409.
            Api.Send("PATCH", $"SpectacleFrame({id})", new { COLOUR_CODE = "RED" }).Expect(202);
        }

        [Fact]
        public void SunglassPostAndPatch()
        {
            long id = Post("Sunglass", new
            {
                BARCODE = "sg801a", DESCRIPTION = "Sun A", CATEGORY_IDENTIFIER = "FRAMES", SUPPLIER_IDENTIFIER = "STOCKSUP",
                GENDER_CODE = "F", STATUS = "N", SIZE = 52.5, UVRATING = 3, RX = true,
                BRANCH_INFO = new { SELLINC = 150m, INVENTORY = true, QOH = 1 }
            });
            Api.Send("PATCH", $"Sunglass({id})", new { UVRATING = 2 }).Expect(202);
            // A UVRATING of 9 is refused; the check below shows the stored rating stays at the 2
            // set just before.
            Api.Send("PATCH", $"Sunglass({id})", new { UVRATING = 9 }).Expect(400);
            using (var db = Api.Db())
            {
                var sunglass = db.SUNGLASSes.Find(id);
                // Sunglasses are stored with STOCK_TYPE 3.
                Assert.Equal(3, sunglass.STOCK_TYPE);
                Assert.Equal(2, sunglass.UVRATING);
                Assert.Equal(2, sunglass.SUNGLASS_BRANCH.Count);
                // Columns the request never set stay null through a PATCH.
                Assert.Null(sunglass.DEPTH);
                Assert.Null(sunglass.TEMPLE);
            }
        }

        [Fact]
        public void SpectacleLensWithAddOns()
        {
            // Add-ons can be created with the lens in one POST, using operation C and a lookup ID.
            long id = Post("SpectacleLens", new
            {
                BARCODE = "sl801a", DESCRIPTION = "Lens A", CATEGORY_IDENTIFIER = "LENSES", SUPPLIER_IDENTIFIER = "STOCKSUP",
                STOCKGRIND = "S", MATERIAL = "P", LENSTYPE = "S", DIAMETER = 70.0m,
                ADDONS = new[] { new { OPERATION = "C", SPECLENS_ADDON_DESCRIPTION_ID = 800L, AMOUNT = 12.5m } },
                BRANCH_INFO = new { SELLINC = 80m, INVENTORY = true, QOH = 2, DEFAULT_SELLQTY = 2 }
            });
            // U and D are refused on POST.
            Api.Send("POST", "SpectacleLens", new
            {
                BARCODE = "sl801b", DESCRIPTION = "Lens B", CATEGORY_IDENTIFIER = "LENSES", SUPPLIER_IDENTIFIER = "STOCKSUP",
                ADDONS = new[] { new { OPERATION = "U", ID = 1L } }
            }).Expect(400);
            // The add-on ID is kept for the update and delete operations further down.
            long addOnId;
            using (var db = Api.Db())
            {
                var lens = db.SPECLENSES.Find(id);
                var addOn = lens.SPECLENSADDONS.Single();
                // The add-on made from lookup 800 must carry S800 as its single health fund code.
                Assert.Equal("S800", addOn.SINGLE_HEALTH_FUND);
                Assert.Equal(12.5m, addOn.AMOUNT);
                // DEFAULT_SELLQTY in the request is stored as DEFAULTSELLQTY on every branch row.
                Assert.All(lens.SPECLENSES_BRANCH, b => Assert.Equal(2, b.DEFAULTSELLQTY));
                addOnId = addOn.ID;
            }
            // One PATCH can mix operations: U changes the existing add-on by ID, and C adds one
            // from lookup 801.
            Api.Send("PATCH", $"SpectacleLens({id})", new
            {
                ADDONS = new object[]
                {
                    new { OPERATION = "U", ID = addOnId, AMOUNT = 15m },
                    new { OPERATION = "C", SPECLENS_ADDON_DESCRIPTION_ID = 801L, AMOUNT = 5m }
                }
            }).Expect(202);
            // An unknown operation makes the whole PATCH fail with 400.
            Api.Send("PATCH", $"SpectacleLens({id})", new { ADDONS = new[] { new { OPERATION = "X", ID = addOnId } } }).Expect(400);
            using (var db = Api.Db())
            {
                var addOns = db.SPECLENSADDONS.Where(a => a.SPECLENSESID == id).OrderBy(a => a.ID).ToList();
                // Ordered by ID, the older add-on now holds 15 and the new one holds 5, so the
                // refused request changed neither.
                Assert.Equal(new[] { 15m, 5m }, addOns.Select(a => a.AMOUNT.Value));
                // Creating the 801 add-on logs both of its fund codes, S801 and M801, under
                // STOCK_TYPE 4.
                Assert.Contains(db.STOCK_TRANSACTIONS.Where(t => t.STOCKID == id && t.STOCK_TYPE == 4).ToList(),
                    t => t.DESCRIPTION == "Add-On 'S801','M801' created");
            }
            // D removes the add-on by ID, leaving only the one added from lookup 801.
            Api.Send("PATCH", $"SpectacleLens({id})", new { ADDONS = new[] { new { OPERATION = "D", ID = addOnId } } }).Expect(202);
            using (var db = Api.Db())
                Assert.Equal(1, db.SPECLENSADDONS.Count(a => a.SPECLENSESID == id));
        }

        [Fact]
        public void SpectacleLensAddonPostAndPut()
        {
            long id = Post("SpectacleLensAddon", Simple("ad801a", "LENSES"));
            // The PUT's BRANCH_INFO names EAST, so only EAST's sell price changes.
            Api.Send("PUT", $"SpectacleLensAddon({id})", new
            {
                DESCRIPTION = "Addon put", CATEGORY_IDENTIFIER = "LENSES", SUPPLIER_IDENTIFIER = "STOCKSUP",
                BRANCH_INFO = new { BRANCH_IDENTIFIER = "EAST", SELLINC = 25m }
            }).Expect(202);
            using (var db = Api.Db())
            {
                var addOn = db.SPECTACLELENS_ADDON.Find(id);
                Assert.Equal("Addon put", addOn.DESCRIPTION);
                // Lens add-ons use STOCK_TYPE 8.
                Assert.Equal(8, addOn.STOCK_TYPE);
                Assert.Equal(25m, addOn.SPECTACLELENS_ADDON_BRANCH.Single(b => b.BRANCH_IDENTIFIER == "EAST").SELLINC);
                // MAIN keeps the sell price of 20 it got from Simple at creation.
                Assert.Equal(20m, addOn.SPECTACLELENS_ADDON_BRANCH.Single(b => b.BRANCH_IDENTIFIER == "MAIN").SELLINC);
            }
        }

        [Fact]
        public void SpectacleLensTintPostAndPatch()
        {
            long id = Post("SpectacleLensTint", new
            {
                BARCODE = "ti801a", DESCRIPTION = "Tint A", CATEGORY_IDENTIFIER = "LENSES", SUPPLIER_IDENTIFIER = "STOCKSUP",
                TYPE = "Q", BRANCH_INFO = new { SELLINC = 20m }
            });
            // TYPE Q was accepted on POST and S is accepted on PATCH, while Z is refused.
            Api.Send("PATCH", $"SpectacleLensTint({id})", new { TYPE = "S" }).Expect(202);
            Api.Send("PATCH", $"SpectacleLensTint({id})", new { TYPE = "Z" }).Expect(400);
            using (var db = Api.Db())
            {
                Assert.Equal("S", db.SPECTACLELENS_TINT.Find(id).TYPE);
                // The accepted PATCH logs a Modified transaction under STOCK_TYPE 9.
                Assert.Contains(db.STOCK_TRANSACTIONS.Where(t => t.STOCKID == id && t.STOCK_TYPE == 9).ToList(),
                    t => t.TYPE == "Modified");
            }
        }

        [Fact]
        public void ContactLensTintPostAndPatch()
        {
            long id = Post("ContactLensTint", Simple("ct801a", "LENSES"));
            Api.Send("PATCH", $"ContactLensTint({id})", new { CIBA_CODE = "C1" }).Expect(202);
            using (var db = Api.Db())
            {
                var tint = db.CONTACTLENS_TINT.Find(id);
                Assert.Equal("C1", tint.CIBA_CODE);
                // Contact lens tints use STOCK_TYPE 10 and get a row for each of the two branches.
                Assert.Equal(10, tint.STOCK_TYPE);
                Assert.Equal(2, tint.CONTACTLENS_TINT_BRANCH.Count);
            }
        }

        [Fact]
        public void SolutionPostAndPatch()
        {
            long id = Post("Solution", Simple("so801a", "SUNDRIES"));
            Api.Send("PATCH", $"Solution({id})", new { NOTES = "Keep cool" }).Expect(202);
            using (var db = Api.Db())
            {
                var solution = db.SOLUTIONS.Find(id);
                Assert.Equal("Keep cool", solution.NOTES);
                // The QOH of 4 from Simple reached every branch row.
                Assert.All(solution.SOLUTIONS_BRANCH, b => Assert.Equal(4, b.QOH));
            }
        }

        [Fact]
        public void OtherItemPostAndPatch()
        {
            long id = Post("OtherItem", Simple("ot801a", "SUNDRIES"));
            Api.Send("PATCH", $"OtherItem({id})", new { IS_VTE = true }).Expect(202);
            using (var db = Api.Db())
            {
                var item = db.ITEMS.Find(id);
                Assert.True(item.IS_VTE);
                // Other items use STOCK_TYPE 7.
                Assert.Equal(7, item.STOCK_TYPE);
            }
            // A PUT replaces the whole item, so a required field it leaves out is refused.
            var json = Api.Send("PUT", $"OtherItem({id})", new { CATEGORY_IDENTIFIER = "SUNDRIES", SUPPLIER_IDENTIFIER = "STOCKSUP" }).Expect(400);
            // The refusal uses the same code 201 as other required fields left empty.
            Assert.Equal("201", (string) json["error"]["code"]);
            // The refused PUT left the description from creation in place.
            using (var db = Api.Db())
                Assert.Equal("Item ot801a", db.ITEMS.Find(id).DESCRIPTION);
        }

        [Fact]
        public void AnEditNamingABranchAddedAfterTheItemGivesItItsRow()
        {
            // Creates one item in each of eight sets while only the two seeded branches exist;
            // each pair holds the set name for the URL and the new ID.
            var items = new[]
            {
                ("SpectacleFrame", Post("SpectacleFrame", Frame("nb801-2"))),
                ("Sunglass", Post("Sunglass", Frame("nb801-3"))),
                ("SpectacleLens", Post("SpectacleLens", Simple("nb801-4", "LENSES"))),
                ("Solution", Post("Solution", Simple("nb801-6", "SUNDRIES"))),
                ("OtherItem", Post("OtherItem", Simple("nb801-7", "SUNDRIES"))),
                ("SpectacleLensAddon", Post("SpectacleLensAddon", Simple("nb801-8", "LENSES"))),
                ("SpectacleLensTint", Post("SpectacleLensTint", Simple("nb801-9", "LENSES"))),
                ("ContactLensTint", Post("ContactLensTint", Simple("nb801-10", "LENSES")))
            };
            // The new branch is inserted by SQL after the items exist, so none of them has a row
            // for it yet.
            using (var db = Api.Db())
                db.Database.ExecuteSqlCommand("INSERT INTO BRANCH (IDENTIFIER, NAME) VALUES ('NB801', 'New branch')");
            try
            {
                // Each PATCH names the new branch and must be accepted.
                foreach (var (set, id) in items)
                    Api.Send("PATCH", $"{set}({id})", new { BRANCH_INFO = new { BRANCH_IDENTIFIER = "NB801", SELLINC = 7m } }).Expect(202);
                using (var db = Api.Db())
                {
                    // Indexes 0, 4 and 7 pick the frame, the other item and the contact lens tint;
                    // the other five sets are checked only by their 202.
                    long frameId = items[0].Item2, itemId = items[4].Item2, tintId = items[7].Item2;
                    Assert.Equal(7m, db.SPECFRAME_BRANCH.Single(b => b.SPECFRAMEID == frameId && b.BRANCH_IDENTIFIER == "NB801").SELLINC);
                    Assert.Equal(7m, db.ITEMS_BRANCH.Single(b => b.ITEMSID == itemId && b.BRANCH_IDENTIFIER == "NB801").SELLINC);
                    // The two seeded branch rows plus the one just added give 3.
                    Assert.Equal(3, db.CONTACTLENS_TINT_BRANCH.Count(b => b.CONTACTLENS_TINTID == tintId));
                }
            }
            finally
            {
                // The branch row is deleted even when an assertion fails, because other tests
                // expect two branch rows for each new item.
                using (var db = Api.Db())
                    db.Database.ExecuteSqlCommand("DELETE FROM BRANCH WHERE IDENTIFIER = 'NB801'");
            }
        }

        [Fact]
        public void BarcodeQueueTakesEveryStockType()
        {
            // Each pair holds the STOCK_TYPE the queue is given and the new item's ID; the
            // sunglass is built by hand with QOH 4 and no sell price.
            var ids = new[]
            {
                (2, Post("SpectacleFrame", Frame("bq801-2"))),
                (3, Post("Sunglass", new
                {
                    BARCODE = "bq801-3", DESCRIPTION = "Item bq801-3", CATEGORY_IDENTIFIER = "FRAMES", SUPPLIER_IDENTIFIER = "STOCKSUP",
                    GENDER_CODE = "B", STATUS = "N", BRANCH_INFO = new { INVENTORY = true, QOH = 4 }
                })),
                (4, Post("SpectacleLens", Simple("bq801-4", "LENSES"))),
                (6, Post("Solution", Simple("bq801-6", "SUNDRIES"))),
                (7, Post("OtherItem", Simple("bq801-7", "SUNDRIES"))),
                (8, Post("SpectacleLensAddon", Simple("bq801-8", "LENSES"))),
                (9, Post("SpectacleLensTint", Simple("bq801-9", "LENSES"))),
                (10, Post("ContactLensTint", Simple("bq801-10", "LENSES")))
            };
            foreach (var (type, id) in ids)
            {
                // Queue entries are made for EAST and answer 201 with their own ID.
                long queued = (long) Api.Send("POST", "BarcodeQueueItem", new { STOCK_TYPE = type, STOCK_ID = id, BRANCH_IDENTIFIER = "EAST" }).Expect(201)["ID"];
                using (var db = Api.Db())
                {
                    var row = db.BARCODE_QUEUE.Find(queued);
                    // The queue entry carries the stored, upper-cased barcode, so bq801-6 appears
                    // as BQ801-6.
                    Assert.Equal("BQ801-" + type, row.BARCODE);
                    // Frame describes frames as "Frame …", so the word is swapped to compare them
                    // with the same pattern as the other items.
                    Assert.Equal("Item bq801-" + type, row.DESCRIPTION.Replace("Frame", "Item"));
                    Assert.Equal(type, row.STOCK_TYPE);
                    // The expected QTY is the QOH each item was created with (3 from Frame, 4 from
                    // Simple or the hand-built sunglass), except types 8, 9 and 10, which expect
                    // 0; for example type 6 gives 4 and type 9 gives 0.
                    Assert.Equal(type == 8 || type == 9 || type == 10 ? 0 : (type == 2 ? 3 : 4), row.QTY);
                }
            }
            // An ID with no item gives code 810.
            Assert.Equal("810", (string) Api.Send("POST", "BarcodeQueueItem", new { STOCK_TYPE = 2, STOCK_ID = 999999, BRANCH_IDENTIFIER = "EAST" }).Expect(400)["error"]["code"]);
            // Type 1 with the frame's ID is refused, and so is an unknown branch in the next
            // request.
            Api.Send("POST", "BarcodeQueueItem", new { STOCK_TYPE = 1, STOCK_ID = ids[0].Item2, BRANCH_IDENTIFIER = "EAST" }).Expect(400);
            Api.Send("POST", "BarcodeQueueItem", new { STOCK_TYPE = 2, STOCK_ID = ids[0].Item2, BRANCH_IDENTIFIER = "NOWHERE" }).Expect(400);
        }

        [Fact]
        public void BarcodeQueueTakesADemoContactLens()
        {
            // Queues the seeded contact lens 401 under STOCK_TYPE 5; no test in this file creates
            // a contact lens through the API.
            long queued = (long) Api.Send("POST", "BarcodeQueueItem", new { STOCK_TYPE = 5, STOCK_ID = 401, BRANCH_IDENTIFIER = "EAST" }).Expect(201)["ID"];
            using (var db = Api.Db())
            {
                var row = db.BARCODE_QUEUE.Find(queued);
                Assert.Equal("CL401", row.BARCODE);
                Assert.Equal("Optix Monthly 6 pack", row.DESCRIPTION);
                Assert.Equal(5, row.STOCK_TYPE);
                // The expected QTY at EAST is 4.
                Assert.Equal(4, row.QTY);
            }
        }

        [Fact]
        public void BarcodeUsedByAnotherStockItemIsRefused()
        {
            Post("OtherItem", Simple("dup801", "SUNDRIES"));
            // The same barcode in another set and another letter case is refused, so the duplicate
            // check spans all stock sets after upper-casing.
            Api.Send("POST", "SpectacleFrame", Frame("DUP801")).Expect(400);
            // Spaces are trimmed before the duplicate check, and a null barcode is refused
            // outright.
            Api.Send("POST", "Solution", Simple(" dup801 ", "SUNDRIES")).Expect(400);
            Api.Send("POST", "ContactLensTint", Simple(null, "LENSES")).Expect(400);
        }

        [Fact]
        public void UnknownCategorySupplierBrandOrCodeIsRefused()
        {
            long id = Post("SpectacleFrame", Frame("uk801a"));
            // Each refused PATCH changes one field to an unknown lookup, an unknown code or an
            // out-of-range size.
            Api.Send("PATCH", $"SpectacleFrame({id})", new { CATEGORY_IDENTIFIER = "NOCAT" }).Expect(400);
            Api.Send("PATCH", $"SpectacleFrame({id})", new { SUPPLIER_IDENTIFIER = "NOSUP" }).Expect(400);
            Api.Send("PATCH", $"SpectacleFrame({id})", new { BRAND_IDENTIFIER = "NOBRAND" }).Expect(400);
            Api.Send("PATCH", $"SpectacleFrame({id})", new { GENDER_CODE = "X" }).Expect(400);
            Api.Send("PATCH", $"SpectacleFrame({id})", new { SIZE = 12345.0 }).Expect(400);
            Api.Send("POST", "SpectacleLens", new
            {
                BARCODE = "uk801b", DESCRIPTION = "Lens", CATEGORY_IDENTIFIER = "LENSES", SUPPLIER_IDENTIFIER = "STOCKSUP", MATERIAL = "NOPE"
            }).Expect(400);
            Api.Send("POST", "OtherItem", new
            {
                BARCODE = "uk801c", DESCRIPTION = "Other", CATEGORY_IDENTIFIER = "NOCAT", SUPPLIER_IDENTIFIER = "STOCKSUP"
            }).Expect(400);
            using (var db = Api.Db())
            {
                // None of the refused PATCH requests changed the stored category.
                Assert.Equal("FRAMES", db.SPECFRAMEs.Find(id).CATEGORY_IDENTIFIER);
                // Stored barcodes are upper case, so the refused lens is searched for as UK801B.
                Assert.False(db.SPECLENSES.Any(l => l.BARCODE == "UK801B"));
            }
        }

        [Fact]
        public void QohChangeWritesAuditAndTransaction()
        {
            long id = Post("SpectacleFrame", Frame("qo801a"));
            // In one PATCH, MAIN's QOH goes from the frame's 3 to 7 and its sell price from 99 to
            // 120.50.
            Api.Send("PATCH", $"SpectacleFrame({id})", new { BRANCH_INFO = new { BRANCH_IDENTIFIER = "MAIN", QOH = 7, SELLINC = 120.5m } }).Expect(202);
            long solutionId = Post("Solution", Simple("qo801b", "SUNDRIES"));
            // The solution's QOH at EAST goes from 4 down to 1.
            Api.Send("PATCH", $"Solution({solutionId})", new { BRANCH_INFO = new { BRANCH_IDENTIFIER = "EAST", QOH = 1 } }).Expect(202);
            using (var db = Api.Db())
            {
                // The newest audit row for this barcode at MAIN is taken.
                var audit = db.QOH_AUDIT.Where(a => a.BARCODE == "QO801A" && a.BRANCH_IDENTIFIER == "MAIN").OrderByDescending(a => a.ID).First();
                // PRE_QOH 3 and POST_QOH 7 give QTY 4 (7 − 3); INVENTORY_TYPE 2 matches the
                // frame's STOCK_TYPE, and TYPE is 16.
                Assert.Equal(new long?[] { 3, 7, 4, 16, 2 }, new[] { audit.PRE_QOH, audit.POST_QOH, audit.QTY, audit.TYPE, audit.INVENTORY_TYPE });
                // EAST was not named, so none of its audit rows reaches 7.
                Assert.False(db.QOH_AUDIT.Any(a => a.BARCODE == "QO801A" && a.BRANCH_IDENTIFIER == "EAST" && a.POST_QOH == 7));
                var changes = db.STOCK_TRANSACTIONS.Where(t => t.STOCKID == id && t.STOCK_TYPE == 2 && t.TYPE == "Modified").ToList();
                Assert.Contains(changes, t => t.DESCRIPTION == "QOH changed from '3' to '7'" && t.BRANCH_IDENTIFIER == "MAIN" && t.CURRENT_QOH == 7);
                // Sell prices are logged in dollars with two decimals, so 99 appears as $99.00.
                Assert.Contains(changes, t => t.DESCRIPTION == "Sell (Inc-Tax) changed from '$99.00' to '$120.50'");
                var solutionAudit = db.QOH_AUDIT.Single(a => a.BARCODE == "QO801B" && a.BRANCH_IDENTIFIER == "EAST" && a.POST_QOH == 1);
                // Going from 4 down to 1 gives QTY -3, with INVENTORY_TYPE 6 for solutions.
                Assert.Equal(new long?[] { 4, -3, 16, 6 }, new[] { solutionAudit.PRE_QOH, solutionAudit.QTY, solutionAudit.TYPE, solutionAudit.INVENTORY_TYPE });
            }
        }
    }
}
