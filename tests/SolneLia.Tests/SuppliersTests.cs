/*
 * Exercises the supplier side of the API end to end, through OData-style list, key and navigation
 * URLs. Read tests query fixed demo rows. Write tests create fresh suppliers through NewSupplier,
 * then check the stored rows either with a follow-up GET or directly through a database context
 * from Api.Db. Every request goes through Api.Send, and its Expect call pins the status code and
 * yields the JSON body. Validation failures are told apart by the string in error.code, so a
 * maintainer changing rule codes must change these assertions too. Each write test uses its own
 * identifiers, which keeps the duplicate-identifier checks from tripping across tests.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SolneLia.Tests
{
    /// <summary>
    /// Suppliers, supplier reps, frame brands and contact lens brands. The reads use the
    /// demo rows 400-402; the writes make their own suppliers.
    /// </summary>
    public class SuppliersTests
    {
        /// <summary>
        /// Creates a supplier with only an identifier and a name, the two fields the create rules
        /// require, and returns its new key. NAME is derived as identifier plus " Pty", so S4PATCH
        /// gets "S4PATCH Pty", which the PATCH test relies on.
        /// </summary>
        private static long NewSupplier(string identifier)
        {
            return (long) Api.Send("POST", "Supplier", new { IDENTIFIER = identifier, NAME = identifier + " Pty" }).Expect(201)["ID"];
        }

        /// <summary>
        /// Projects one string field out of each element of the OData value array, in response
        /// order, so tests can compare ordered identifiers with Assert.Equal or look for one with
        /// Assert.Contains.
        /// </summary>
        private static string[] Values(JObject json, string field)
        {
            return json["value"].Select(v => (string) v[field]).ToArray();
        }

        // ---------- Suppliers

        [Fact]
        public void SuppliersListHidesSuppliersWithAnEmptyIdentifier()
        {
            // Three keys are requested but only two identifiers are expected, so the row in that
            // range with an empty identifier must be dropped from the list. Ordering by ID keeps
            // OPTIX before FRAMECO.
            var json = Api.Send("GET", "Suppliers?$filter=ID ge 400 and ID le 402&$orderby=ID").Expect(200);
            Assert.Equal(new[] { "OPTIX", "FRAMECO" }, Values(json, "IDENTIFIER"));
        }

        [Fact]
        public void SupplierByKey()
        {
            // Key lookup follows the same rule as the list: 400 comes back with its name, while
            // 402, left out of the list above, answers 404.
            Assert.Equal("Optix Lens Supplies", (string) Api.Send("GET", "Suppliers(400)").Expect(200)["NAME"]);
            Api.Send("GET", "Suppliers(402)").Expect(404);
        }

        [Fact]
        public void SupplierRepsOfASupplier()
        {
            var json = Api.Send("GET", "Suppliers(400)/SupplierReps").Expect(200);
            Assert.Contains("Olivia", Values(json, "FIRST_NAME"));
            // Besides finding a known rep, every returned rep must carry SUPPLIER_ID 400, which
            // checks that the navigation filters by the parent key.
            Assert.All(json["value"], r => Assert.Equal(400, (long) r["SUPPLIER_ID"]));
        }

        [Fact]
        public void FrameBrandsOfASupplier()
        {
            var json = Api.Send("GET", "Suppliers(401)/FrameBrands").Expect(200);
            Assert.Contains("RIMLINE", Values(json, "IDENTIFIER"));
            Assert.All(json["value"], b => Assert.Equal(401, (long) b["SUPPLIER_ID"]));
            // Supplier 400 has no frame brands, so the navigation must answer 200 with an empty
            // value array rather than 404.
            Assert.Empty(Api.Send("GET", "Suppliers(400)/FrameBrands").Expect(200)["value"]);
        }

        [Fact]
        public void ContactLensBrandsOfASupplier()
        {
            var json = Api.Send("GET", "Suppliers(400)/ContactLensBrands?$orderby=ID").Expect(200);
            // Take(2) compares only the first two descriptions by ID, so extra brands after them
            // don't break the test. Supplier 401 must return an empty array.
            Assert.Equal(new[] { "Optix Daily 30 pack", "Optix Monthly 6 pack" }, Values(json, "DESCRIPTION").Take(2));
            Assert.Empty(Api.Send("GET", "Suppliers(401)/ContactLensBrands").Expect(200)["value"]);
        }

        // ---------- Supplier

        [Fact]
        public void SupplierCreateStoresTheIdentifierNormalised()
        {
            // The identifier, state and suburb are sent padded and in lower case. The row is then
            // read straight from the database so the stored values and audit fields are checked as
            // saved.
            var id = (long) Api.Send("POST", "Supplier", new { IDENTIFIER = " s4post ", NAME = "Post Supplies", STATE = " qld ", SUBURB = "Brisbane" }).Expect(201)["ID"];
            using (var db = Api.Db())
            {
                var supplier = db.SUPPLIERs.Find(id);
                Assert.Equal("S4POST", supplier.IDENTIFIER);
                Assert.Equal("QLD", supplier.STATE);
                Assert.Equal("BRISBANE", supplier.SUBURB);
                // USER_ADDED is filled in as DEMO although the request never sends it, and
                // IMPORT_FRAME_DISPLAY, also unsent, is stored false.
                Assert.Equal("DEMO", supplier.USER_ADDED);
                Assert.False(supplier.IMPORT_FRAME_DISPLAY);
            }
        }

        [Fact]
        public void SupplierCreateRules()
        {
            // Seeds S4DUP first, so the later create with " s4dup" has an existing identifier to
            // collide with.
            NewSupplier("S4DUP");
            // Code 201 marks a missing required field: IDENTIFIER here, and NAME on the next line.
            Assert.Equal("201", (string) Api.Send("POST", "Supplier", new { NAME = "No identifier" }).Expect(400)["error"]["code"]);
            Assert.Equal("201", (string) Api.Send("POST", "Supplier", new { IDENTIFIER = "S4NONAME" }).Expect(400)["error"]["code"]);
            // The duplicate check runs on the trimmed, upper-cased identifier.
            Assert.Equal("205", (string) Api.Send("POST", "Supplier", new { IDENTIFIER = " s4dup", NAME = "Again" }).Expect(400)["error"]["code"]);
            // S4TOOLONG01 is eleven characters and is refused with 204. "  S4PADDED  " is twelve
            // characters with its spaces but eight once trimmed, and it is accepted, so the length
            // limit applies after trimming.
            Assert.Equal("204", (string) Api.Send("POST", "Supplier", new { IDENTIFIER = "S4TOOLONG01", NAME = "Long" }).Expect(400)["error"]["code"]);
            Api.Send("POST", "Supplier", new { IDENTIFIER = "  S4PADDED  ", NAME = "Padded" }).Expect(201);
        }

        [Fact]
        public void SupplierReplace()
        {
            var id = NewSupplier("S4PUT");
            // The PUT answers 202 and echoes the same ID, so replace updates the existing row
            // instead of creating another.
            Assert.Equal(id, (long) Api.Send("PUT", $"Supplier({id})", new { NAME = "Replaced", IDENTIFIER = "S4OTHER" }).Expect(202)["ID"]);
            using (var db = Api.Db())
            {
                var supplier = db.SUPPLIERs.Find(id);
                Assert.Equal("Replaced", supplier.NAME);
                // The identifier is written on create only.
                Assert.Equal("S4PUT", supplier.IDENTIFIER);
                // Replace fills USER_EDITED the way create fills USER_ADDED.
                Assert.Equal("DEMO", supplier.USER_EDITED);
            }
        }

        [Fact]
        public void SupplierPatchChangesOnlyTheFieldsSent()
        {
            var id = NewSupplier("S4PATCH");
            // Only TELEPHONE1 is sent, so NAME must keep the value NewSupplier derived, "S4PATCH
            // Pty".
            Api.Send("PATCH", $"Supplier({id})", new { TELEPHONE1 = "07 3000 0000" }).Expect(202);
            using (var db = Api.Db())
            {
                var supplier = db.SUPPLIERs.Find(id);
                Assert.Equal("07 3000 0000", supplier.TELEPHONE1);
                Assert.Equal("S4PATCH Pty", supplier.NAME);
            }
            // A name of a single space counts as missing under code 201, so required fields are
            // checked after trimming on PATCH as well as on create.
            Assert.Equal("201", (string) Api.Send("PATCH", $"Supplier({id})", new { NAME = " " }).Expect(400)["error"]["code"]);
            // A PATCH on a key with no row is expected to answer 404, not a 400 validation error.
            Api.Send("PATCH", "Supplier(4999)", new { NAME = "Nobody" }).Expect(404);
        }

        // ---------- SupplierReps

        [Fact]
        public void SupplierRepsList()
        {
            // Filters reps by supplier through the query string rather than through the navigation
            // used earlier.
            var json = Api.Send("GET", "SupplierReps?$filter=SUPPLIER_ID eq 401").Expect(200);
            Assert.Contains("frank@frameco.example.com", Values(json, "EMAIL"));
        }

        [Fact]
        public void SupplierRepByKey()
        {
            Assert.Equal("Lens", (string) Api.Send("GET", "SupplierReps(400)").Expect(200)["SURNAME"]);
            Api.Send("GET", "SupplierReps(4999)").Expect(404);
        }

        [Fact]
        public void SupplierOfARep()
        {
            // Navigating from rep 401 to its parent yields a single supplier object, read
            // directly, not a value array.
            Assert.Equal("FRAMECO", (string) Api.Send("GET", "SupplierReps(401)/Supplier").Expect(200)["IDENTIFIER"]);
        }

        // ---------- SupplierRep

        [Fact]
        public void SupplierRepCreate()
        {
            var supplierId = NewSupplier("S4REP");
            // RATING 10 is accepted, while SupplierRepRules shows that 11 is refused.
            var id = (long) Api.Send("POST", "SupplierRep", new { SUPPLIER_ID = supplierId, FIRST_NAME = "Rita", SURNAME = "Rep", RATING = 10 }).Expect(201)["ID"];
            var json = Api.Send("GET", $"Suppliers({supplierId})/SupplierReps").Expect(200);
            // Single proves that the new supplier has exactly one rep, and it fails if the
            // navigation returns reps of other suppliers.
            Assert.Equal(id, (long) json["value"].Single()["ID"]);
            Assert.Equal(10, (int) json["value"].Single()["RATING"]);
        }

        [Fact]
        public void SupplierRepRules()
        {
            var supplierId = NewSupplier("S4REPRULE");
            // Each refusal isolates one rule. Code 201 is a missing supplier key or first name,
            // 202 is a supplier key with no row, and 203 is a rating outside 0 to 10, probed at 11
            // and -1.
            Assert.Equal("201", (string) Api.Send("POST", "SupplierRep", new { FIRST_NAME = "Rita" }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "SupplierRep", new { SUPPLIER_ID = 4999, FIRST_NAME = "Rita" }).Expect(400)["error"]["code"]);
            Assert.Equal("201", (string) Api.Send("POST", "SupplierRep", new { SUPPLIER_ID = supplierId }).Expect(400)["error"]["code"]);
            Assert.Equal("203", (string) Api.Send("POST", "SupplierRep", new { SUPPLIER_ID = supplierId, FIRST_NAME = "Rita", RATING = 11 }).Expect(400)["error"]["code"]);
            Assert.Equal("203", (string) Api.Send("POST", "SupplierRep", new { SUPPLIER_ID = supplierId, FIRST_NAME = "Rita", RATING = -1 }).Expect(400)["error"]["code"]);
            // A PATCH on a rep key with no row answers 404.
            Api.Send("PATCH", "SupplierRep(4999)", new { PHONE = "0" }).Expect(404);
        }

        [Fact]
        public void SupplierRepReplaceKeepsTheSupplier()
        {
            var supplierId = NewSupplier("S4REPPUT");
            var otherId = NewSupplier("S4REPPUT2");
            var id = (long) Api.Send("POST", "SupplierRep", new { SUPPLIER_ID = supplierId, FIRST_NAME = "Rita", PHONE = "0411" }).Expect(201)["ID"];
            // The PUT names a different supplier and leaves PHONE out. The checks below show that
            // replace clears the unsent PHONE to null but keeps the rep under its original
            // supplier.
            Api.Send("PUT", $"SupplierRep({id})", new { SUPPLIER_ID = otherId, FIRST_NAME = "Rhonda", RATING = 4 }).Expect(202);
            using (var db = Api.Db())
            {
                var rep = db.SUPPLIER_REP.Find(id);
                Assert.Equal("Rhonda", rep.FIRST_NAME);
                Assert.Null(rep.PHONE);
                Assert.Equal(4, rep.RATING);
                Assert.Equal(supplierId, rep.SUPPLIER_ID);
            }
        }

        [Fact]
        public void SupplierRepPatchChangesOnlyTheFieldsSent()
        {
            var supplierId = NewSupplier("S4REPPAT");
            var id = (long) Api.Send("POST", "SupplierRep", new { SUPPLIER_ID = supplierId, FIRST_NAME = "Rita", RATING = 7 }).Expect(201)["ID"];
            // Only EMAIL is sent. The GET that follows checks that FIRST_NAME and RATING survive
            // and that USER_EDITED is filled in.
            Api.Send("PATCH", $"SupplierRep({id})", new { EMAIL = "rita@example.com" }).Expect(202);
            var json = Api.Send("GET", $"SupplierReps({id})").Expect(200);
            Assert.Equal("rita@example.com", (string) json["EMAIL"]);
            Assert.Equal("Rita", (string) json["FIRST_NAME"]);
            Assert.Equal(7, (int) json["RATING"]);
            Assert.Equal("DEMO", (string) json["USER_EDITED"]);
        }

        // ---------- FrameBrands

        [Fact]
        public void FrameBrandsList()
        {
            var json = Api.Send("GET", "FrameBrands?$filter=SUPPLIER_ID eq 401&$orderby=ID").Expect(200);
            // Ordering by ID puts RIMLINE before CLASSIC, and Take(2) ignores any further brands
            // of supplier 401.
            Assert.Equal(new[] { "RIMLINE", "CLASSIC" }, Values(json, "IDENTIFIER").Take(2));
        }

        [Fact]
        public void FrameBrandByKey()
        {
            // Brand 401 is CLASSIC and belongs to supplier 401.
            var json = Api.Send("GET", "FrameBrands(401)").Expect(200);
            Assert.Equal("CLASSIC", (string) json["IDENTIFIER"]);
            Assert.Equal(401, (long) json["SUPPLIER_ID"]);
            Api.Send("GET", "FrameBrands(4999)").Expect(404);
        }

        [Fact]
        public void SupplierOfAFrameBrand()
        {
            // Follows the brand's supplier link. Supplier 401 is FRAMECO, so its name is expected.
            Assert.Equal("Frame Company", (string) Api.Send("GET", "FrameBrands(401)/Supplier").Expect(200)["NAME"]);
        }

        // ---------- FrameBrand

        [Fact]
        public void FrameBrandCreateStoresTheSupplierIdentifier()
        {
            var supplierId = NewSupplier("S4FB");
            // The database read checks that the brand identifier is trimmed and upper-cased and
            // that the supplier's identifier is copied into SUPPLIER_IDENTIFIER. The GET afterward
            // checks that SUPPLIER_ID is returned.
            var id = (long) Api.Send("POST", "FrameBrand", new { SUPPLIER_ID = supplierId, IDENTIFIER = " vista ", DOWNLOAD = true }).Expect(201)["ID"];
            using (var db = Api.Db())
            {
                var brand = db.FRAMEBRANDS.Find(id);
                Assert.Equal("VISTA", brand.IDENTIFIER);
                Assert.Equal("S4FB", brand.SUPPLIER_IDENTIFIER);
                Assert.True(brand.DOWNLOAD);
            }
            Assert.Equal(supplierId, (long) Api.Send("GET", $"FrameBrands({id})").Expect(200)["SUPPLIER_ID"]);
        }

        [Fact]
        public void FrameBrandCreateRules()
        {
            var supplierId = NewSupplier("S4FBRULE");
            var otherId = NewSupplier("S4FBRULE2");
            // The codes match those for supplier reps: 201 for no supplier key or no identifier,
            // and 202 for a supplier key with no row.
            Assert.Equal("201", (string) Api.Send("POST", "FrameBrand", new { IDENTIFIER = "ORPHAN" }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "FrameBrand", new { SUPPLIER_ID = 4999, IDENTIFIER = "ORPHAN" }).Expect(400)["error"]["code"]);
            Assert.Equal("201", (string) Api.Send("POST", "FrameBrand", new { SUPPLIER_ID = supplierId }).Expect(400)["error"]["code"]);
            Api.Send("POST", "FrameBrand", new { SUPPLIER_ID = supplierId, IDENTIFIER = "TWIN" }).Expect(201);
            // "twin " clashes with TWIN after trimming and upper-casing, giving 205 for a
            // duplicate within the same supplier.
            Assert.Equal("205", (string) Api.Send("POST", "FrameBrand", new { SUPPLIER_ID = supplierId, IDENTIFIER = "twin " }).Expect(400)["error"]["code"]);
            // Duplicates are counted per supplier.
            Api.Send("POST", "FrameBrand", new { SUPPLIER_ID = otherId, IDENTIFIER = "TWIN" }).Expect(201);
        }

        [Fact]
        public void FrameBrandReplaceChangesOnlyDownload()
        {
            var supplierId = NewSupplier("S4FBPUT");
            var otherId = NewSupplier("S4FBPUT2");
            var id = (long) Api.Send("POST", "FrameBrand", new { SUPPLIER_ID = supplierId, IDENTIFIER = "KEEP", DOWNLOAD = false }).Expect(201)["ID"];
            // The PUT changes every field, but the database read shows that only DOWNLOAD and the
            // edit user took effect, while IDENTIFIER and the copied supplier identifier stay as
            // created.
            Api.Send("PUT", $"FrameBrand({id})", new { SUPPLIER_ID = otherId, IDENTIFIER = "CHANGED", DOWNLOAD = true }).Expect(202);
            using (var db = Api.Db())
            {
                var brand = db.FRAMEBRANDS.Find(id);
                Assert.True(brand.DOWNLOAD);
                Assert.Equal("KEEP", brand.IDENTIFIER);
                Assert.Equal("S4FBPUT", brand.SUPPLIER_IDENTIFIER);
                Assert.Equal("DEMO", brand.USER_EDITED);
            }
            // A PUT that leaves DOWNLOAD out keeps it.
            Api.Send("PUT", $"FrameBrand({id})", new { IDENTIFIER = "KEEP" }).Expect(202);
            using (var db = Api.Db())
                Assert.True(db.FRAMEBRANDS.Find(id).DOWNLOAD);
            // Replace on a brand key with no row answers 404.
            Api.Send("PUT", "FrameBrand(4999)", new { DOWNLOAD = true }).Expect(404);
        }
    }
}
