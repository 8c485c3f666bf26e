/*
 * Drives the lens order and prescription endpoints end to end through Api.Send, then checks the
 * results in the JSON answers and directly in the database through Api.Db. Each test builds a
 * fresh LensData. It inserts its own patient, three users, supplier, catalogue items, add-on and
 * cancel reason, and keeps their keys and identifiers for the request bodies. Refusal tests change
 * one value at a time in an otherwise valid body, so the error code or field named in the message
 * can be pinned to that value. Reads that list rows filter on the per-instance Tag so they don't
 * match other tests' data.
 */
using System;
using System.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    /// <summary>Rows the lens order and prescription tests need, each with its own identifiers.</summary>
    internal class LensData
    {
        /// <summary>
        /// Shared by every instance across threads. It is incremented with Interlocked so two tests
        /// building LensData at once still get different numbers.
        /// </summary>
        private static int counter;

        /// <summary>
        /// Makes every identifier and barcode of this instance distinct, so the REFERENCE and
        /// COMMENT filters below match only this instance's rows. It is "L10", then the counter
        /// value, then six upper-case hex characters from a new Guid; the third instance built gets
        /// "L103" followed by those six characters.
        /// </summary>
        public readonly string Tag;
        public long PatientId, OptometristId, DispenserId, OtherUserId, ReasonId, AddonId;
        public string Optometrist, Dispenser, OtherUser, Supplier, ContactLens, SpecLens, SpecFrame, Addon, Reason;

        public LensData()
        {
            Tag = "L10" + System.Threading.Interlocked.Increment(ref counter) + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            using (var db = Api.Db())
            {
                // Each initializer assigns the identifier or barcode to both the new row and the
                // matching field here in one expression, so the fields hold exactly what was
                // inserted.
                var patient = db.PATIENTs.Add(new PATIENT { SURNAME = "Lens" + Tag, GIVEN = "Pat" });
                // Three user rows with different USER_TYPE values. The tests expect the
                // optometrist to pass both the optometrist and the dispenser checks, the dispenser
                // to pass only the dispenser check, and the other user to pass neither.
                var optometrist = db.USERS.Add(new USER { IDENTIFIER = Optometrist = "O" + Tag, USER_TYPE = 1 });
                var dispenser = db.USERS.Add(new USER { IDENTIFIER = Dispenser = "D" + Tag, USER_TYPE = 2 });
                var other = db.USERS.Add(new USER { IDENTIFIER = OtherUser = "X" + Tag, USER_TYPE = 3 });
                db.SUPPLIERs.Add(new SUPPLIER { IDENTIFIER = Supplier = "S" + Tag, NAME = "Lens supplier" });
                db.CONTACTLENSES.Add(new CONTACTLENS { BARCODE = ContactLens = "CL" + Tag, DESCRIPTION = "Daily " + Tag });
                db.SPECLENSES.Add(new SPECLENS { BARCODE = SpecLens = "SL" + Tag, DESCRIPTION = "Single vision " + Tag });
                db.SPECFRAMEs.Add(new SPECFRAME { BARCODE = SpecFrame = "SF" + Tag, MODEL = "M" + Tag });
                var addon = db.SPECTACLELENS_ADDON.Add(new SPECTACLELENS_ADDON { BARCODE = Addon = "SA" + Tag, DESCRIPTION = "Coating " + Tag });
                var reason = db.CANCELLED_REASONS.Add(new CANCELLED_REASONS { REASON = Reason = "Changed mind " + Tag });
                // One SaveChanges for all rows. The database-generated IDs are filled in by it, so
                // they are read only after this call.
                db.SaveChanges();
                PatientId = patient.ID;
                OptometristId = optometrist.ID;
                DispenserId = dispenser.ID;
                OtherUserId = other.ID;
                AddonId = addon.ID;
                ReasonId = reason.ID;
            }
        }

        /// <summary>
        /// Builds a valid contact lens order body. Each argument, when null, falls back to this
        /// instance's own patient, lens barcode or dispenser, so a test can swap exactly one value.
        /// REFERENCE carries the Tag for filtering, and RXDATE is one month before today.
        /// </summary>
        public object ContactLensOrder(long? patientId = null, string leftLens = null, string dispenser = null)
        {
            return new
            {
                PATIENT_ID = patientId ?? PatientId,
                BRANCH_IDENTIFIER = "MAIN",
                DELIVERY_BRANCH = "EAST",
                SUPPLIER_IDENTIFIER = Supplier,
                LEFT_LENS_BARCODE = leftLens ?? ContactLens,
                LEFT_SPHERE = "-1.25",
                LEFT_QTY = 2,
                LEFT_DNHML = "D",
                DISPENSER_IDENTIFIER = dispenser ?? Dispenser,
                WHEN_READY = "S",
                REFERENCE = Tag,
                RXDATE = DateTime.Today.AddMonths(-1)
            };
        }
    }

    public class LensOrdersTests
    {
        [Fact]
        public void ContactLensOrderPostThenListAndGetByKey()
        {
            var data = new LensData();
            // Writes go to the singular route (ContactLensOrder) and reads to the plural one
            // (ContactLensOrders). The new key comes back as ID in the 201 answer.
            var id = (long) Api.Send("POST", "ContactLensOrder", data.ContactLensOrder()).Expect(201)["ID"];

            var json = Api.Send("GET", $"ContactLensOrders({id})").Expect(200);
            Assert.Equal(data.PatientId, (long) json["PATIENT_ID"]);
            Assert.Equal(data.ContactLens, (string) json["LEFT_LENS_BARCODE"]);
            // The catalogue description is copied onto the order.
            Assert.Equal("Daily " + data.Tag, (string) json["LEFT_LENS_DESCRIPTION"]);
            Assert.Equal("EAST", (string) json["DELIVERY_BRANCH"]);
            Assert.False((bool) json["CANCELLED"]);

            // The filter on the unique Tag with $count=true must give a count of exactly one: the
            // order just posted.
            var list = Api.Send("GET", $"ContactLensOrders?$filter=REFERENCE eq '{data.Tag}'&$count=true").Expect(200);
            Assert.Equal(1, (int) list["@odata.count"]);
            Assert.Equal(id, (long) list["value"][0]["ID"]);
            // A key no row is expected to have gives 404 rather than an empty answer.
            Api.Send("GET", "ContactLensOrders(987654)").Expect(404);
        }

        [Fact]
        public void ContactLensOrderPostRefusesUnknownPatientLensAndNonDispenser()
        {
            var data = new LensData();
            // An unknown patient gives code 202 with the field name in the message. The same code
            // appears further down for an unknown cancel reason.
            var json = Api.Send("POST", "ContactLensOrder", data.ContactLensOrder(patientId: 987654)).Expect(400);
            Assert.Equal("202", (string) json["error"]["code"]);
            Assert.Contains("PATIENT_ID", (string) json["error"]["message"]);

            json = Api.Send("POST", "ContactLensOrder", data.ContactLensOrder(leftLens: "NO" + data.Tag)).Expect(400);
            Assert.Contains("LEFT_LENS_BARCODE", (string) json["error"]["message"]);

            // The dispenser check takes what the spectacle order's check takes: dispensers and
            // optometrists, not other user types.
            json = Api.Send("POST", "ContactLensOrder", data.ContactLensOrder(dispenser: data.OtherUser)).Expect(400);
            // Code 827 comes back for a user that is neither dispenser nor optometrist. The
            // optometrist is then accepted with 201.
            Assert.Equal("827", (string) json["error"]["code"]);
            Api.Send("POST", "ContactLensOrder", data.ContactLensOrder(dispenser: data.Optometrist)).Expect(201);
        }

        [Fact]
        public void ContactLensOrderPatchKeepsReceivedDateAndCancelsWithAKnownReason()
        {
            var data = new LensData();
            var id = (long) Api.Send("POST", "ContactLensOrder", data.ContactLensOrder()).Expect(201)["ID"];
            // Built with DateTimeKind.Local. The assertions below use DateTime equality, which
            // compares ticks only, so they hold when the stored value keeps the same local
            // wall-clock time.
            var received = new DateTime(2025, 3, 4, 10, 0, 0, DateTimeKind.Local);

            // The order of these two PATCHes matters. The first sets RECEIVED_DATE and API_STATUS,
            // the second sends only PRACTICE_COMMENTS, and the row is read after both to show the
            // second did not clear the first's fields.
            Api.Send("PATCH", $"ContactLensOrder({id})", new { RECEIVED_DATE = received, API_STATUS = "RECEIVED" }).Expect(202);
            // A PATCH that leaves RECEIVED_DATE out keeps it.
            Api.Send("PATCH", $"ContactLensOrder({id})", new { PRACTICE_COMMENTS = "Called patient" }).Expect(202);
            // Read straight from the table rather than through GET, so the check sees the stored
            // columns.
            using (var db = Api.Db())
            {
                var order = db.CONTACT_LENS_ORDERS.Find(id);
                Assert.Equal(received, order.RECEIVED_DATE);
                Assert.Equal("RECEIVED", order.API_STATUS);
                Assert.Equal("Called patient", order.PRACTICE_COMMENTS);
            }

            // Cancelling needs a reason that exists; the reason's text is stored.
            Assert.Equal("201", (string) Api.Send("PATCH", $"ContactLensOrder({id})", new { CANCELLED = true }).Expect(400)["error"]["code"]);
            // The three cancel PATCHes step from no reason (code 201, above), to a reason ID no
            // row has (code 202), to this instance's reason, which is accepted with 202.
            Assert.Equal("202", (string) Api.Send("PATCH", $"ContactLensOrder({id})", new { CANCELLED = true, CANCELLED_REASON_ID = 987654 }).Expect(400)["error"]["code"]);
            Api.Send("PATCH", $"ContactLensOrder({id})", new { CANCELLED = true, CANCELLED_REASON_ID = data.ReasonId }).Expect(202);
            using (var db = Api.Db())
            {
                var order = db.CONTACT_LENS_ORDERS.Find(id);
                Assert.True(order.CANCELLED);
                // The contact lens order stores the reason's text. The spectacle order test
                // further down instead expects the reason's ID in its CANCELLED_REASON column.
                Assert.Equal(data.Reason, order.CANCELLED_REASON);
                // Cancelling also leaves the earlier RECEIVED_DATE in place.
                Assert.Equal(received, order.RECEIVED_DATE);
            }
            // A PATCH to a missing key answers 404 even though the body itself is valid.
            Api.Send("PATCH", "ContactLensOrder(987654)", new { PRACTICE_COMMENTS = "x" }).Expect(404);
        }

        [Fact]
        public void ContactLensRxPostThenListAndGetByKey()
        {
            var data = new LensData();
            // Posted with both lens barcodes and a right sphere, but with LEFT_EYE_ONLY set; the
            // reads below check what that does to the right-eye values.
            var id = (long) Api.Send("POST", "ContactLensRx", new
            {
                PATIENT_ID = data.PatientId,
                OPTOMETRIST_ID = data.OptometristId,
                BRANCH_IDENTIFIER = "MAIN",
                RXDATE = DateTime.Today.AddDays(-3),
                EXPIRY_DATE = DateTime.Today.AddYears(1),
                LEFT_LENS_BARCODE = data.ContactLens,
                RIGHT_LENS_BARCODE = data.ContactLens,
                LEFT_SPHERE = "-2.00",
                RIGHT_SPHERE = "-2.50",
                LEFT_EYE_ONLY = true,
                COMMENT = data.Tag
            }).Expect(201)["ID"];

            var json = Api.Send("GET", $"ContactLensRxs({id})").Expect(200);
            // The optometrist is stored by IDENTIFIER and read back as its ID; a left-eye-only Rx
            // keeps no right-eye values.
            Assert.Equal(data.OptometristId, (long) json["OPTOMETRIST_ID"]);
            Assert.Equal(data.ContactLens, (string) json["LEFT_LENS_BARCODE"]);
            Assert.Equal("-2.00", (string) json["LEFT_SPHERE"]);
            // The right sphere and right barcode were both posted, yet both come back null.
            Assert.Null((string) json["RIGHT_SPHERE"]);
            Assert.Null((string) json["RIGHT_LENS_BARCODE"]);

            // COMMENT carries the Tag, so exactly one Rx matches.
            var list = Api.Send("GET", $"ContactLensRxs?$filter=COMMENT eq '{data.Tag}'").Expect(200);
            Assert.Single(list["value"]);
        }

        [Fact]
        public void ContactLensRxPostRefusesUnknownPatientOptometristAndLens()
        {
            var data = new LensData();
            // Builds an Rx body in which only patient, optometrist and lens vary. The first two
            // calls pass a null lens so the lens cannot be the value being refused.
            Func<long, long, string, object> rx = (patient, optometrist, lens) => new
            {
                PATIENT_ID = patient,
                OPTOMETRIST_ID = optometrist,
                BRANCH_IDENTIFIER = "MAIN",
                RXDATE = DateTime.Today,
                EXPIRY_DATE = DateTime.Today.AddYears(1),
                LEFT_LENS_BARCODE = lens
            };
            // Each call breaks one value in turn: a patient ID no row is expected to have, then
            // the dispenser's user ID given as optometrist, then a barcode made by prefixing "NO"
            // to the Tag, which LensData never inserts.
            Assert.Contains("PATIENT_ID", (string) Api.Send("POST", "ContactLensRx", rx(987654, data.OptometristId, null)).Expect(400)["error"]["message"]);
            // A dispenser is not an optometrist.
            Assert.Contains("OPTOMETRIST_ID", (string) Api.Send("POST", "ContactLensRx", rx(data.PatientId, data.DispenserId, null)).Expect(400)["error"]["message"]);
            Assert.Contains("LEFT_LENS_BARCODE", (string) Api.Send("POST", "ContactLensRx", rx(data.PatientId, data.OptometristId, "NO" + data.Tag)).Expect(400)["error"]["message"]);
        }

        [Fact]
        public void SpectacleLensRxPostThenPatchChangesThePdFields()
        {
            var data = new LensData();
            // Posts a spectacle Rx by OPTOMETRIST_ID with a left lens, sphere, horizontal prism
            // type and both distance PDs. A PATCH then sends a mix of PD and non-PD fields.
            var id = (long) Api.Send("POST", "SpectacleLensRx", new
            {
                PATIENT_ID = data.PatientId,
                OPTOMETRIST_ID = data.OptometristId,
                BRANCH_IDENTIFIER = "MAIN",
                RXDATE = DateTime.Today,
                EXPIRY_DATE = DateTime.Today.AddYears(2),
                LEFT_LENS_BARCODE = data.SpecLens,
                LEFT_SPHERE = "+1.00",
                LEFT_HPRISM_TYPE = "IN",
                LEFT_PD = "31",
                RIGHT_PD = "32"
            }).Expect(201)["ID"];

            // LEFT_SPHERE is sent with a new value in the same PATCH as the PD fields. The
            // assertions expect it to keep its posted value while the PDs change.
            Api.Send("PATCH", $"SpectacleLensRx({id})", new { LEFT_NEARPD = "29", RIGHT_PD = "33", LEFT_SPHERE = "+9.00" }).Expect(202);
            using (var db = Api.Db())
            {
                var rx = db.SPECTACLE_RX.Find(id);
                // The optometrist's ID is stored as that user's IDENTIFIER and the lens barcode as
                // LEFT_LENSCODE. The description is copied from the SPECLENSES row.
                Assert.Equal(data.Optometrist, rx.USER_IDENTIFIER);
                Assert.Equal(data.SpecLens, rx.LEFT_LENSCODE);
                Assert.Equal("Single vision " + data.Tag, rx.LEFT_LENS_DESCRIPTION);
                // Only the PD fields change; the others stay as posted.
                Assert.Equal("31", rx.LEFT_PD);
                Assert.Equal("29", rx.LEFT_NEARPD);
                Assert.Equal("33", rx.RIGHT_PD);
                Assert.Equal("+1.00", rx.LEFT_SPHERE);
                // USER_EDITED records the API user that sent the PATCH.
                Assert.Equal(Api.User, rx.USER_EDITED);
            }
        }

        [Fact]
        public void SpectacleLensRxPostRefusesUnknownOptometristLensAndPrismType()
        {
            var data = new LensData();
            // Builds a spectacle Rx body that varies the optometrist, the right lens and the right
            // vertical prism type. EXPIRY_DATE equals RXDATE, and the last call accepts that.
            Func<long, string, string, object> rx = (optometrist, lens, prism) => new
            {
                PATIENT_ID = data.PatientId,
                OPTOMETRIST_ID = optometrist,
                BRANCH_IDENTIFIER = "MAIN",
                RXDATE = DateTime.Today,
                EXPIRY_DATE = DateTime.Today,
                RIGHT_LENS_BARCODE = lens,
                RIGHT_VPRISM_TYPE = prism
            };
            Assert.Contains("OPTOMETRIST_ID", (string) Api.Send("POST", "SpectacleLensRx", rx(data.OtherUserId, null, null)).Expect(400)["error"]["message"]);
            Assert.Contains("RIGHT_LENS_BARCODE", (string) Api.Send("POST", "SpectacleLensRx", rx(data.OptometristId, "NO" + data.Tag, null)).Expect(400)["error"]["message"]);
            // An unknown prism type gives code 203. "DOWN" passes with the same optometrist and
            // lens and answers 201.
            Assert.Equal("203", (string) Api.Send("POST", "SpectacleLensRx", rx(data.OptometristId, data.SpecLens, "SIDEWAYS")).Expect(400)["error"]["code"]);
            Api.Send("POST", "SpectacleLensRx", rx(data.OptometristId, data.SpecLens, "DOWN")).Expect(201);
        }

        /// <summary>
        /// Builds a valid spectacle order body. Each optional argument overrides one value, and
        /// null falls back to this LensData's rows. LITERALITY defaults to "L" and DOMINANT_EYE to
        /// null, and ADDONS holds one add-on given by its ID.
        /// </summary>
        private static object SpectacleOrder(LensData data, string literality = "L", string dominantEye = null, long? patientId = null, long? addonId = null, string lens = null)
        {
            return new
            {
                PATIENT_ID = patientId ?? data.PatientId,
                BRANCH_IDENTIFIER = "MAIN",
                DELIVERY_BRANCH = "MAIN",
                SUPPLIER_IDENTIFIER = data.Supplier,
                LEFT_LENS_BARCODE = lens ?? data.SpecLens,
                SPECFRAME_BARCODE = data.SpecFrame,
                DISPENSER_IDENTIFIER = data.Dispenser,
                LITERALITY = literality,
                DOMINANT_EYE = dominantEye,
                LEFT_HPRISM_TYPE = "OUT",
                REFERENCE = data.Tag,
                ADDONS = new[] { new { SPECLENS_ADDON_ID = addonId ?? data.AddonId } }
            };
        }

        [Fact]
        public void SpectacleLensOrderPostWritesTheOrderAndItsAddOns()
        {
            var data = new LensData();
            var id = (long) Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data)).Expect(201)["ID"];
            using (var db = Api.Db())
            {
                var order = db.SPECTACLE_ORDERS.Find(id);
                Assert.Equal(data.PatientId, order.PATIENTID);
                // The eye selection code is stored as a word; an empty one as "Q".
                Assert.Equal("left", order.LITERALITY);
                Assert.Equal("Q", order.DOMINANT_EYE);
                Assert.Equal("Single vision " + data.Tag, order.LEFT_LENS_DESCRIPTION);
                Assert.Equal(data.SpecFrame, order.FRAME_BARCODE);
                // The frame is posted by barcode, and its MODEL is copied from the SPECFRAME row.
                Assert.Equal("M" + data.Tag, order.MODEL);
                // FRAME_STOCK_TYPE is expected to be 2 even though the body sends no stock type.
                Assert.Equal(2, order.FRAME_STOCK_TYPE);
                // Single fails if the add-on was written zero or several times. The one row's
                // barcode and description come from the add-on posted only by ID.
                var addOn = db.SPECTACLE_ORDERS_ADD_ONS.Single(a => a.SPECTACLE_ORDER_ID == id);
                Assert.Equal(data.Addon, addOn.BARCODE);
                Assert.Equal("Coating " + data.Tag, addOn.DESCRIPTION);
            }
        }

        [Fact]
        public void SpectacleLensOrderPostRefusesUnknownValuesAndEyeSelectionsOutsideNlr()
        {
            var data = new LensData();
            // "B" as eye selection gives code 203. A bad dominant eye, patient, lens barcode or
            // add-on ID each gives a message naming its field.
            Assert.Equal("203", (string) Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data, literality: "B")).Expect(400)["error"]["code"]);
            Assert.Contains("DOMINANT_EYE", (string) Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data, dominantEye: "X")).Expect(400)["error"]["message"]);
            Assert.Contains("PATIENT_ID", (string) Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data, patientId: 987654)).Expect(400)["error"]["message"]);
            Assert.Contains("LEFT_LENS_BARCODE", (string) Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data, lens: "NO" + data.Tag)).Expect(400)["error"]["message"]);
            Assert.Contains("SPECTACLELENS_ADDON_ID", (string) Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data, addonId: 987654)).Expect(400)["error"]["message"]);
            // None of the five refused posts may leave an order row behind. That includes the
            // add-on case, where only the ADDONS entry is bad.
            using (var db = Api.Db())
                Assert.False(db.SPECTACLE_ORDERS.Any(o => o.REFERENCE == data.Tag));

            // "N" with a right dominant eye passes, so the refusals above come from the values and
            // not from the body's shape.
            Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data, literality: "N", dominantEye: "R")).Expect(201);
        }

        [Fact]
        public void SpectacleLensOrderPatchChangesMeasurementsAndCancelsWithAKnownReason()
        {
            var data = new LensData();
            var id = (long) Api.Send("POST", "SpectacleLensOrder", SpectacleOrder(data)).Expect(201)["ID"];
            var received = new DateTime(2025, 5, 6, 9, 30, 0, DateTimeKind.Local);

            // RECEIVED_DATE, a PD and WRAP change in one PATCH. WRAP is sent as an integer and
            // read back as the decimal 5.
            Api.Send("PATCH", $"SpectacleLensOrder({id})", new { RECEIVED_DATE = received, LEFT_PD = "31.5", WRAP = 5 }).Expect(202);
            // The same cancel sequence as for contact lens orders: 201 without a reason, then 202
            // for a reason ID no row has, then accepted.
            Assert.Equal("201", (string) Api.Send("PATCH", $"SpectacleLensOrder({id})", new { CANCELLED = true }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("PATCH", $"SpectacleLensOrder({id})", new { CANCELLED = true, CANCELLED_REASON_ID = 987654 }).Expect(400)["error"]["code"]);
            Api.Send("PATCH", $"SpectacleLensOrder({id})", new { CANCELLED = true, CANCELLED_REASON_ID = data.ReasonId }).Expect(202);
            using (var db = Api.Db())
            {
                var order = db.SPECTACLE_ORDERS.Find(id);
                Assert.True(order.CANCELLED);
                // Here the column holds the reason's ID, not its text.
                Assert.Equal(data.ReasonId, order.CANCELLED_REASON);
                Assert.Equal(received, order.RECEIVED_DATE);
                Assert.Equal("31.5", order.LEFT_PD);
                Assert.Equal(5m, order.WRAP);
                // LITERALITY keeps the word stored at POST, because no PATCH mentions it.
                Assert.Equal("left", order.LITERALITY);
            }
            // A PATCH to a missing key answers 404.
            Api.Send("PATCH", "SpectacleLensOrder(987654)", new { LEFT_PD = "30" }).Expect(404);
        }
    }
}
