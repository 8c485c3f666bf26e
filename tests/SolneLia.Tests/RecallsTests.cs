/*
 * Tests for patient recalls. Each test gives its own patient number to AddRecalls, which writes an
 * initial and a subsequent EYE2 recall straight to the database. The test then drives the API with
 * Api.Send and checks the answer and, through a fresh Api.Db context, the stored rows. Marking an
 * initial recall sent, alone by PUT or several at once by POST to PatientRecallsBatch, also gives
 * the patient's subsequent recall a due date of the send date plus its NOMONTHS. Refusals come
 * back as 400 with an error code. A batch with any bad entry saves none of its entries.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    /// <summary>Patients' recalls: marking them sent one by one or in a batch, and reading them.</summary>
    public class RecallsTests
    {
        /// <summary>An initial recall due 2024-06-01 and its subsequent recall (no due date) for a patient of its own.</summary>
        private static (long initial, long subsequent) AddRecalls(long patientId, DateTime? sent = null)
        {
            // The context is disposed when the block ends, so later reads open their own context
            // and see what the API stored.
            using (var db = Api.Db())
            {
                var initial = new PATIENT_RECALLS { PATIENTID = patientId, RECALLIDENT = "EYE2", RECALL_TYPE = "Initial", NOMONTHS = 24, DATE_DUE = new DateTime(2024, 6, 1), DATE_SENT = sent, SENT_VIA = sent.HasValue ? "SMS" : null };
                var subsequent = new PATIENT_RECALLS { PATIENTID = patientId, RECALLIDENT = "EYE2", RECALL_TYPE = "Subsequent", NOMONTHS = 12 };
                db.PATIENT_RECALLS.Add(initial);
                db.PATIENT_RECALLS.Add(subsequent);
                db.SaveChanges();
                // The IDs are read after SaveChanges, once the database has assigned them; both
                // rows are saved together in that one call.
                return (initial.ID, subsequent.ID);
            }
        }

        /// <summary>
        /// The run date and the send date are the same midnight UTC instant, built from a
        /// yyyy-MM-dd string and paired with the channel.
        /// </summary>
        private static object Sent(string run, string via) => new { DATE_RUN = run + "T00:00:00Z", DATE_SENT = run + "T00:00:00Z", SENT_VIA = via };

        [Fact]
        public void PatientRecallPutMarksItSentAndDatesTheNextSubsequentRecall()
        {
            var (initial, subsequent) = AddRecalls(61001);
            // PUT answers 202 and echoes the recall's ID.
            Assert.Equal(initial, (long) Api.Send("PUT", $"PatientRecall({initial})", Sent("2024-06-10", "Letter")).Expect(202)["ID"]);
            using (var db = Api.Db())
            {
                var row = db.PATIENT_RECALLS.Find(initial);
                Assert.Equal(new DateTime(2024, 6, 10), row.DATE_SENT);
                Assert.Equal("Letter", row.SENT_VIA);
                // The subsequent recall had no due date; with NOMONTHS 12 it becomes due exactly
                // one year after the send date, not after the initial recall's own due date.
                Assert.Equal(new DateTime(2025, 6, 10), db.PATIENT_RECALLS.Find(subsequent).DATE_DUE);
            }
        }

        [Fact]
        public void PatientRecallPutChecksTheRecallAndItsValues()
        {
            var (initial, subsequent) = AddRecalls(61002);
            // Sending before the initial recall's due date gives 832.
            Assert.Equal("832", (string) Api.Send("PUT", $"PatientRecall({initial})", Sent("2024-05-01", "SMS")).Expect(400)["error"]["code"]);
            // The subsequent recall, which has no due date of its own, is refused with 831.
            Assert.Equal("831", (string) Api.Send("PUT", $"PatientRecall({subsequent})", Sent("2024-07-01", "SMS")).Expect(400)["error"]["code"]);
            // An unknown SENT_VIA value gives 203.
            Assert.Equal("203", (string) Api.Send("PUT", $"PatientRecall({initial})", Sent("2024-07-01", "Carrier Pigeon")).Expect(400)["error"]["code"]);
            // This patient's initial recall is already marked sent, so sending it again gives 830.
            var (sent, _) = AddRecalls(61003, new DateTime(2024, 6, 2));
            Assert.Equal("830", (string) Api.Send("PUT", $"PatientRecall({sent})", Sent("2024-07-01", "SMS")).Expect(400)["error"]["code"]);
            // An ID with no row gives 404 rather than a 400 with a code.
            Api.Send("PUT", "PatientRecall(999999)", Sent("2024-07-01", "SMS")).Expect(404);
        }

        [Fact]
        public void PatientRecallsByKeyAndSent()
        {
            var (initial, subsequent) = AddRecalls(61004, new DateTime(2024, 6, 2));
            // Reads by key use the plural set name PatientRecalls, while writes use PatientRecall.
            var json = Api.Send("GET", $"PatientRecalls({subsequent})").Expect(200);
            Assert.Equal("Subsequent", (string) json["RECALL_TYPE"]);
            // The stored PATIENTID column comes back under the name PATIENT_ID.
            Assert.Equal(61004, (int) json["PATIENT_ID"]);
            Api.Send("GET", "PatientRecalls(999999)").Expect(404);

            // Sent() returns only recalls that have a send date, narrowed here by $filter to this
            // test's patient, so the unsent subsequent recall is left out.
            var sent = (JArray) Api.Send("GET", "PatientRecalls/Default.Sent()?$filter=PATIENT_ID eq 61004").Expect(200)["value"];
            Assert.Single(sent);
            Assert.Equal(initial, (long) sent[0]["ID"]);
            // AddRecalls never writes a description, so this text is supplied on the server side
            // for the EYE2 recall.
            Assert.Equal("Two-yearly eye examination", (string) sent[0]["DESCRIPTION"]);
            // The same read without credentials is refused with 401.
            Api.Send("GET", $"PatientRecalls({subsequent})", client: Api.Client(null)).Expect(401);
        }

        [Fact]
        public void PatientRecallsBatchMarksEveryRecallSent()
        {
            var (first, _) = AddRecalls(61005);
            var (second, next) = AddRecalls(61006);
            // Two patients, each sent on a different day and by a different channel, so the checks
            // can tell the two entries apart.
            var body = new { PATIENT_RECALLS = new[] { new { ID = first, DATE_RUN = "2024-06-05T00:00:00Z", DATE_SENT = "2024-06-05T00:00:00Z", SENT_VIA = "SMS" }, new { ID = second, DATE_RUN = "2024-06-06T00:00:00Z", DATE_SENT = "2024-06-06T00:00:00Z", SENT_VIA = "Email" } } };
            var json = Api.Send("POST", "PatientRecallsBatch", body).Expect(202);
            Assert.True((bool) json["SUCCESS"]);
            // ERRORS is a JSON array serialised into a string, so an empty result is the text
            // "[]".
            Assert.Equal("[]", (string) json["ERRORS"]);
            using (var db = Api.Db())
            {
                Assert.Equal("SMS", db.PATIENT_RECALLS.Find(first).SENT_VIA);
                Assert.Equal(new DateTime(2024, 6, 6), db.PATIENT_RECALLS.Find(second).DATE_SENT);
                // Only the second patient's subsequent recall is checked: sent on the 6th, due one
                // year later.
                Assert.Equal(new DateTime(2025, 6, 6), db.PATIENT_RECALLS.Find(next).DATE_DUE);
            }
        }

        [Fact]
        public void PatientRecallsBatchWithABadRecallReportsItAndSavesNone()
        {
            var (good, next) = AddRecalls(61007);
            var (early, _) = AddRecalls(61008);
            // The three entries are a valid send, a send before the due date, and an ID with no
            // recall.
            var body = new { PATIENT_RECALLS = new[] {
                new { ID = good, DATE_RUN = "2024-06-05T00:00:00Z", DATE_SENT = "2024-06-05T00:00:00Z", SENT_VIA = "SMS" },
                new { ID = early, DATE_RUN = "2024-05-05T00:00:00Z", DATE_SENT = "2024-05-05T00:00:00Z", SENT_VIA = "SMS" },
                new { ID = 999999L, DATE_RUN = "2024-06-05T00:00:00Z", DATE_SENT = "2024-06-05T00:00:00Z", SENT_VIA = "SMS" } } };
            var json = Api.Send("POST", "PatientRecallsBatch", body).Expect(202);
            Assert.False((bool) json["SUCCESS"]);
            // FAILED counts the two bad entries; the valid entry is not counted.
            Assert.Equal(2, (int) json["FAILED"]);
            var errors = JArray.Parse((string) json["ERRORS"]);
            // Errors keep the order of the request and carry the failing ID.
            Assert.Equal(new[] { early, 999999L }, errors.Select(e => (long) e["ID"]));
            // The early send gives 832 and the unknown ID gives 202.
            Assert.Equal(new[] { "832", "202" }, errors.Select(e => (string) e["Code"]));
            // With any error the good recall is not saved either.
            using (var db = Api.Db())
            {
                Assert.Null(db.PATIENT_RECALLS.Find(good).DATE_SENT);
                // The subsequent recall also stays undated, so dating the next recall is held back
                // along with the rest.
                Assert.Null(db.PATIENT_RECALLS.Find(next).DATE_DUE);
            }
        }
    }
}
