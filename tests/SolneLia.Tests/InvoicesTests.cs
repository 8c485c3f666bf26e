/*
 * Integration tests for patient invoices, patient receipts and institution receipts that pay
 * outstanding rebates. `MakeInvoice` writes one invoice for each test directly to the database,
 * with two rebated lines charged to a new institution, and returns the IDs in a `Setup`. `Payment`
 * turns a `Setup` into an institution receipt body. The tests post it and then read the receipt,
 * the institution payment and the rebate rows back through `Api.Db()`. Requests made with
 * `Api.Client(null)` check that reads without credentials answer 401.
 */
using System;
using System.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    public class InvoicesTests
    {
        private class Setup
        {
            /// <summary>
            /// These are the IDs of the rows written by `MakeInvoice`, used to build requests and
            /// to find rows afterwards.
            /// </summary>
            public long InstitutionId, PatientId, OptometristId, InvoiceId, FirstItemId, SecondItemId;
        }

        /// <summary>
        /// An invoice with two lines charged to a new institution: a rebate of 60 not paid at all
        /// (REBATE_PAID null) and a rebate of 100 with 20 paid, so 140 is outstanding; each line has
        /// its open rebate payment row.
        /// </summary>
        private static Setup MakeInvoice(string institution)
        {
            // The institution, user and patient all take the given identifier, so each test's rows
            // are kept apart.
            using (var db = Api.Db())
            {
                var ins = db.INSTITUTIONS.Add(new INSTITUTION { IDENTIFIER = institution });
                var patient = db.PATIENTs.Add(new PATIENT { GIVEN = "Test", SURNAME = institution });
                var optometrist = db.USERS.Add(new USER { IDENTIFIER = institution, USERNAME = institution, USER_TYPE = 1 });
                var invoice = db.INVOICEs.Add(new INVOICE { SALE_DATE = new DateTime(2024, 5, 1), TOTAL = 300, EXPORTED = false });
                // The first save assigns the patient and invoice IDs that the items and the
                // invoice's patient link below need.
                db.SaveChanges();
                invoice.PATIENTID = patient.ID;
                // The first line is charged without tax, and the second is taxed with 20 of its
                // 100 rebate already paid.
                var first = db.INVOICE_ITEMS.Add(new INVOICE_ITEMS { INVOICEID = invoice.ID, CHARGETO = institution, STOCK_TYPE = 1, IS_GST = false, REBATE = 60, EXPORTED = false });
                var second = db.INVOICE_ITEMS.Add(new INVOICE_ITEMS { INVOICEID = invoice.ID, CHARGETO = institution, STOCK_TYPE = 2, IS_GST = true, REBATE = 100, REBATE_PAID = 20, EXPORTED = false });
                // The item IDs exist only after this save, and the rebate payment rows refer to
                // them.
                db.SaveChanges();
                db.INVOICE_REBATE_PAYMENTS.Add(new INVOICE_REBATE_PAYMENTS { INVOICE_ID = invoice.ID, INVOICE_ITEM_ID = first.ID, PATIENT_ID = patient.ID });
                db.INVOICE_REBATE_PAYMENTS.Add(new INVOICE_REBATE_PAYMENTS { INVOICE_ID = invoice.ID, INVOICE_ITEM_ID = second.ID, PATIENT_ID = patient.ID });
                db.SaveChanges();
                return new Setup
                {
                    InstitutionId = ins.ID, PatientId = patient.ID, OptometristId = optometrist.ID,
                    InvoiceId = invoice.ID, FirstItemId = first.ID, SecondItemId = second.ID
                };
            }
        }

        private static object Payment(Setup s, decimal amount = 140, string paymentType = "HEALTHFUND", DateTime? date = null)
        {
            // The defaults pay the 140 that is outstanding by health fund on 3 June 2024. The date
            // is sent with its UTC offset.
            return new
            {
                INVOICE_ID = s.InvoiceId, INSTITUTION_ID = s.InstitutionId, BRANCH_IDENTIFIER = "MAIN",
                OPTOMETRIST_ID = s.OptometristId, PAYMENT_TYPE_CODE = paymentType, PATIENT_ID = s.PatientId,
                DATE_OF_PAYMENT = (date ?? new DateTime(2024, 6, 3)).ToString("yyyy-MM-dd'T'HH:mm:sszzz"), PAID_AMOUNT = amount
            };
        }

        [Fact]
        public void PatientInvoicesListAndByKey()
        {
            var s = MakeInvoice("INVLIST7");
            // Filtering by patient finds only this test's invoice. Its stored total is 300, which
            // is independent of the rebates.
            var json = Api.Send("GET", $"PatientInvoices?$filter=PATIENT_ID eq {s.PatientId}").Expect(200);
            Assert.Equal(s.InvoiceId, (long) json["value"].Single()["ID"]);
            Assert.Equal(300m, (decimal) Api.Send("GET", $"PatientInvoices({s.InvoiceId})").Expect(200)["TOTAL"]);
            Api.Send("GET", "PatientInvoices(987654)").Expect(404);
            // Reads without credentials answer 401, both for the list and for a single key.
            Api.Send("GET", "PatientInvoices", client: Api.Client(null)).Expect(401);
            Api.Send("GET", $"PatientInvoices({s.InvoiceId})", client: Api.Client(null)).Expect(401);
        }

        [Fact]
        public void PatientReceiptsListAndByKey()
        {
            long id;
            using (var db = Api.Db())
            {
                // The receipt is written directly, with a made-up `USER_ADDED` that the filter
                // below uses to find it.
                var receipt = db.RECEIPTS.Add(new RECEIPT { BRANCH_IDENTIFIER = "EAST", PAID = 42.5m, USER_ADDED = "RCPTLIST7" });
                db.SaveChanges();
                id = receipt.ID;
            }
            var json = Api.Send("GET", "PatientReceipts?$filter=USER_ADDED eq 'RCPTLIST7'").Expect(200);
            Assert.Equal(id, (long) json["value"].Single()["ID"]);
            Assert.Equal(42.5m, (decimal) Api.Send("GET", $"PatientReceipts({id})").Expect(200)["PAID"]);
            Api.Send("GET", "PatientReceipts(987654)").Expect(404);
            Api.Send("GET", "PatientReceipts", client: Api.Client(null)).Expect(401);
        }

        [Fact]
        public void PatientInvoicePutSetsExportedOnTheInvoiceAndItsItems()
        {
            var s = MakeInvoice("INVPUT7");
            // A PUT carrying only `EXPORTED` answers 202 and sets the flag on the invoice and on
            // each of its items.
            Assert.Equal(s.InvoiceId, (long) Api.Send("PUT", $"PatientInvoice({s.InvoiceId})", new { EXPORTED = true }).Expect(202)["ID"]);
            using (var db = Api.Db())
            {
                Assert.True(db.INVOICEs.Find(s.InvoiceId).EXPORTED);
                Assert.All(db.INVOICE_ITEMS.Where(i => i.INVOICEID == s.InvoiceId).ToList(), i => Assert.True(i.EXPORTED));
            }
            Api.Send("PUT", "PatientInvoice(987654)", new { EXPORTED = true }).Expect(404);
        }

        [Fact]
        public void InstitutionReceiptPostPaysTheOutstandingRebates()
        {
            var s = MakeInvoice("INSPOST7");
            // The receipt answers 201 and links to a new institution payment of 140.
            long receiptId = (long) Api.Send("POST", "InstitutionReceipt", Payment(s)).Expect(201)["ID"];
            using (var db = Api.Db())
            {
                var receipt = db.RECEIPTS.Find(receiptId);
                var payment = db.INSTITUTION_PAYMENTS.Find(receipt.INSTITUTION_PAYMENT_ID);
                Assert.Equal(140m, payment.PAID_AMOUNT);
                Assert.Equal("INSPOST7", payment.INSTITUTION_IDENTIFIER);
                Assert.Equal(140m, receipt.PAID);
                // The 60 from the untaxed line is counted under `TOT_CON`, and the 80 from the
                // taxed line under `TOT_FRM`.
                Assert.Equal(60m, receipt.TOT_CON);
                Assert.Equal(80m, receipt.TOT_FRM);
                Assert.Equal(80m, receipt.TOT_FRM_INCGST);
                // Tax at the demo TAXRATE of 10%, taken out of the amount: 140 - 140 / 1.1.
                Assert.Equal(12.73m, receipt.GST_TOTAL);
                // The tax on 60 is 60 − 60/1.1 = 5.45. The other tax figure is the rest of the
                // total, 12.73 − 5.45 = 7.28.
                Assert.Equal(5.45m, receipt.GST_CONS);
                Assert.Equal(7.28m, receipt.GST_DISP);
                var item = db.RECEIPTS_ITEMS.Single(ri => ri.RECEIPT_ID == receiptId);
                Assert.Equal("HEALTHFUND", item.PAYMENT_TYPE);
                Assert.Equal(80m, item.DISP_AMOUNT);

                // Each rebate row is tied to the receipt. The second row records the 80 still owed
                // (100 − 20), and each line's `REBATE_PAID` reaches its full rebate.
                var rebates = db.INVOICE_REBATE_PAYMENTS.Where(r => r.INVOICE_ID == s.InvoiceId).ToList();
                Assert.All(rebates, r => Assert.Equal(receiptId, r.RECEIPT_ID));
                // A first payment (REBATE_PAID still null) records the whole rebate.
                Assert.Equal(60m, rebates.Single(r => r.INVOICE_ITEM_ID == s.FirstItemId).PAID_AMOUNT);
                Assert.Equal(80m, rebates.Single(r => r.INVOICE_ITEM_ID == s.SecondItemId).PAID_AMOUNT);
                Assert.Equal(60m, db.INVOICE_ITEMS.Find(s.FirstItemId).REBATE_PAID);
                Assert.Equal(100m, db.INVOICE_ITEMS.Find(s.SecondItemId).REBATE_PAID);
            }
            // Nothing is left to pay, so a second post is refused.
            Assert.Equal("842", (string) Api.Send("POST", "InstitutionReceipt", Payment(s)).Expect(400)["error"]["code"]);
        }

        [Fact]
        public void InstitutionReceiptPostRefusesWhatCannotBePaid()
        {
            var s = MakeInvoice("INSBAD7");
            // A payment dated tomorrow is refused with 841.
            Assert.Equal("841", (string) Api.Send("POST", "InstitutionReceipt", Payment(s, date: DateTime.Today.AddDays(1))).Expect(400)["error"]["code"]);
            // A payment type of CASH and an unknown payment type are both refused.
            Api.Send("POST", "InstitutionReceipt", Payment(s, paymentType: "CASH")).Expect(400);
            Api.Send("POST", "InstitutionReceipt", Payment(s, paymentType: "NOSUCHTYPE")).Expect(400);
            // Paying 100 against the 140 outstanding is refused with 843.
            Assert.Equal("843", (string) Api.Send("POST", "InstitutionReceipt", Payment(s, amount: 100)).Expect(400)["error"]["code"]);
            using (var db = Api.Db())
                Assert.False(db.INVOICE_REBATE_PAYMENTS.Any(r => r.INVOICE_ID == s.InvoiceId && r.RECEIPT_ID != null));
        }

        [Fact]
        public void InstitutionReceiptsListNestsTheRebatePayments()
        {
            var s = MakeInvoice("INSLIST7");
            long receiptId;
            using (var db = Api.Db())
            {
                // The receipt and the links from both rebate rows are written directly, each
                // rebate row at 70.
                var receipt = db.RECEIPTS.Add(new RECEIPT { INSTITUTION_IDENTIFIER = "INSLIST7", PAID = 140, BRANCH_IDENTIFIER = "MAIN" });
                db.SaveChanges();
                receiptId = receipt.ID;
                foreach (var r in db.INVOICE_REBATE_PAYMENTS.Where(r => r.INVOICE_ID == s.InvoiceId).ToList())
                {
                    r.RECEIPT_ID = receiptId;
                    r.PAID_AMOUNT = 70;
                }
                db.SaveChanges();
            }
            var json = Api.Send("GET", $"InstitutionReceipts?$filter=ID eq {receiptId}").Expect(200);
            var row = json["value"].Single();
            // The listed receipt reports its institution's ID and its paid amount. It nests the
            // rebate payments of both invoice lines, which are compared in ID order.
            Assert.Equal(s.InstitutionId, (long) row["INSTITUTION_ID"]);
            Assert.Equal(140m, (decimal) row["PAID_AMOUNT"]);
            Assert.Equal(new[] { s.FirstItemId, s.SecondItemId }, row["REBATE_PAYMENTS"].Select(r => (long) r["INVOICE_ITEM_ID"]).OrderBy(i => i));
        }
    }
}
