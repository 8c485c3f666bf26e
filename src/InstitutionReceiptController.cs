/*
 * Records one institution paying off the outstanding rebate on a single invoice, as a receipt.
 * Post first runs ModelIsValid, which checks the request and loads the invoice, institution,
 * optometrist, payment type, patient and the institution's unpaid invoice items into private
 * properties. Post then reads those properties inside one database transaction. In it, Post adds
 * an institution payment, a receipt with per-stock-type rebate totals and a single receipt line.
 * It then links each item's open rebate payment row to the new receipt and marks the item's rebate
 * as fully paid.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Common.ReferenceData;
using Common.Utils;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;
using Common.Enums;

namespace SolneLia.Controllers
{
    /// <summary>
    /// The private properties carry state between the two stages of one Post call; only
    /// ModelIsValid sets them, so it must succeed before the transaction block reads them.
    /// </summary>
    public class InstitutionReceiptController : BaseODataController
    {
        private INVOICE Invoice { get; set; }
        /// <summary>
        /// Items of Invoice charged to Institution whose REBATE_PAID is below REBATE, with nulls
        /// counted as 0; they are both summed into the receipt and updated in the loop.
        /// </summary>
        private List<INVOICE_ITEMS> InstitutionInvoiceItems { get; set; }
        /// <summary>
        /// Sum of REBATE minus sum of REBATE_PAID over InstitutionInvoiceItems; the request's
        /// PAID_AMOUNT must equal it exactly.
        /// </summary>
        private decimal InstitutionInvoiceBalance { get; set; }
        private INSTITUTION Institution { get; set; }
        /// <summary>
        /// Loaded only so validation can confirm the patient exists; the receipt itself is written
        /// with a null PATIENT_ID.
        /// </summary>
        private PATIENT Patient { get; set; }
        private StaticReferencePaymentType PaymentType { get; set; }
        private USER Optometrist { get; set; }

        /// <summary>
        /// Authenticates, validates, then writes all rows in one transaction; validation failures
        /// throw BadRequest using the code and message held in error.
        /// </summary>
        public async Task<IHttpActionResult> Post(InstitutionReceiptModel model)
        {
            AuthenticateUser(ApiResource.InstitutionReceipts, HttpMethodType.POST);
            if (RequestIsInvalid(model))
                throw ODataErrorException(System.Net.HttpStatusCode.BadRequest, error.Code, error.Message);

            // ModelIsValid both checks the request and fills the properties used below; its own
            // custom checks set error before returning false.
            if (!await ModelIsValid(model).ConfigureAwait(false))
                throw ODataErrorException(System.Net.HttpStatusCode.BadRequest, error.Code, error.Message);

            // Zero formatted to two places, used for every zero money field on the receipt and its
            // line.
            var decimalZero = Formats.FormatDecimal(0, 2);
            // Created up front so receipt is never null after the using block: if the transaction
            // rolls back, GetActionResult gets this unsaved receipt's default ID while error holds
            // the exception details.
            var receipt = new RECEIPT();

            // The four SaveChangesAsync calls below commit together or are rolled back together by
            // the catch blocks.
            using (var dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // FROM and TO are both the invoice's sale date, so the payment spans exactly
                    // one invoice; PAYMENT_DATE keeps only the date part of the given or current
                    // day.
                    var institutionPayment = new INSTITUTION_PAYMENTS
                    {
                        DATE_ADDED = GetLanlazoAddEditDate(),
                        USER_ADDED = Username,
                        INSTITUTION_IDENTIFIER = Institution.IDENTIFIER,
                        PAYMENT_DATE = (model.DATE_OF_PAYMENT ?? DateTime.Today).Date,
                        PAYMENT_FROM_DATE = Invoice.SALE_DATE,
                        PAYMENT_TO_DATE = Invoice.SALE_DATE,
                        PAID_AMOUNT = model.PAID_AMOUNT
                    };

                    db.INSTITUTION_PAYMENTS.Add(institutionPayment);
                    // Saved before the receipt is built so institutionPayment.ID is available for
                    // INSTITUTION_PAYMENT_ID and for INSPAYCODE in the loop.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // PAYABLE, PAID and DUE all equal the paid amount and CHANGE is 0, because
                    // validation requires an exact payment. Each TOT_ field sums the outstanding
                    // rebate (REBATE minus REBATE_PAID, nulls as 0) of items with one STOCK_TYPE;
                    // the _INCGST fields sum only items whose IS_GST is true. Example: frame items
                    // with rebate 50 paid 0 (IS_GST) and rebate 30 paid 10 (not IS_GST) give
                    // TOT_FRM 70 and TOT_FRM_INCGST 50.
                    receipt = new RECEIPT
                    {
                        DATE_ADDED = GetLanlazoAddEditDate(),
                        USER_ADDED = Username,
                        PAYABLE = model.PAID_AMOUNT,
                        PAID = model.PAID_AMOUNT,
                        DUE = model.PAID_AMOUNT,
                        CHANGE = 0,
                        PATIENT_ID = null,
                        RECEIPT_DATE = model.DATE_OF_PAYMENT ?? DateTime.Today,
                        USER_IDENTIFIER = Optometrist.IDENTIFIER,
                        GST_TOTAL = Formats.FormatDecimal(await CalculateTaxAmountFromValue(model.PAID_AMOUNT).ConfigureAwait(false), 2),
                        TOT_CON = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == 1).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_FRM = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleFrame).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SUN = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.Sunglass).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SLE = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleLens).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SLA = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleLensAddon).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SLT = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleLensTint).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_CLE = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.ContactLens).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_CLT = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.ContactLensTint).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SOL = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.Solution).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_OTH = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.Other).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),

                        TOT_CON_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == 1 && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_FRM_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleFrame && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SUN_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.Sunglass && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SLE_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleLens && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SLA_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleLensAddon && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SLT_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.SpectacleLensTint && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_CLE_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.ContactLens && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_CLT_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.ContactLensTint && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_SOL_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.Solution && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),
                        TOT_OTH_INCGST = Formats.FormatDecimal(InstitutionInvoiceItems.Where(ii => ii.STOCK_TYPE == (int)StockType.Other && (ii.IS_GST == true)).Sum(ii => (ii.REBATE ?? 0) - (ii.REBATE_PAID ?? 0)), 2),

                        TYPE = 1,
                        BRANCH_IDENTIFIER = model.BRANCH_IDENTIFIER,
                        PREPAYMENT = false,
                        PREPAYMENT_USED = decimalZero,
                        EXPORTED = false,
                        BANKED = false,
                        INSTITUTION_IDENTIFIER = Institution.IDENTIFIER,
                        INSTITUTION_PAYMENT_ID = institutionPayment.ID,
                        WAS_CASHSALE = false,
                        ROUNDING = decimalZero,
                        AFTERPAY_REFUNDED = false,
                        EXPORTED_C = false,
                        EXPORTED_D = false

                    };
                    // Must follow the initializer because it reads TOT_CON; GST_DISP is whatever
                    // part of GST_TOTAL is not attributed to TOT_CON.
                    receipt.GST_CONS = Formats.FormatDecimal(await CalculateTaxAmountFromValue(receipt.TOT_CON ?? 0).ConfigureAwait(false), 2);
                    receipt.GST_DISP = (receipt.GST_TOTAL ?? 0) - (receipt.GST_CONS ?? 0);
                    // Each _EXGST total is the category total minus its GST-flagged part; in the
                    // frame example above 70 minus 50 gives 20, the outstanding rebate of the
                    // items not flagged IS_GST.
                    receipt.TOT_CLE_EXGST = (receipt.TOT_CLE ?? 0) - (receipt.TOT_CLE_INCGST ?? 0);
                    receipt.TOT_CLT_EXGST = (receipt.TOT_CLT ?? 0) - (receipt.TOT_CLT_INCGST ?? 0);
                    receipt.TOT_CON_EXGST = (receipt.TOT_CON ?? 0) - (receipt.TOT_CON_INCGST ?? 0);
                    receipt.TOT_FRM_EXGST = (receipt.TOT_FRM ?? 0) - (receipt.TOT_FRM_INCGST ?? 0);
                    receipt.TOT_OTH_EXGST = (receipt.TOT_OTH ?? 0) - (receipt.TOT_OTH_INCGST ?? 0);
                    receipt.TOT_SLA_EXGST = (receipt.TOT_SLA ?? 0) - (receipt.TOT_SLA_INCGST ?? 0);
                    receipt.TOT_SLE_EXGST = (receipt.TOT_SLE ?? 0) - (receipt.TOT_SLE_INCGST ?? 0);
                    receipt.TOT_SLT_EXGST = (receipt.TOT_SLT ?? 0) - (receipt.TOT_SLT_INCGST ?? 0);
                    receipt.TOT_SOL_EXGST = (receipt.TOT_SOL ?? 0) - (receipt.TOT_SOL_INCGST ?? 0);
                    receipt.TOT_SUN_EXGST = (receipt.TOT_SUN ?? 0) - (receipt.TOT_SUN_INCGST ?? 0);

                    db.RECEIPTS.Add(receipt);
                    // Saved now so receipt.ID is set before the receipt line and the rebate
                    // payment rows refer to it.
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // One line carries the whole payment, split into the TOT_CON part and the
                    // rest. Example: paid 120 with TOT_CON 40 gives CONS_AMOUNT 40 and DISP_AMOUNT
                    // 80. The GST split is copied from the receipt.
                    db.RECEIPTS_ITEMS.Add(new RECEIPTS_ITEMS
                    {
                        DATE_ADDED = GetLanlazoAddEditDate(),
                        USER_ADDED = Username,
                        RECEIPT_ID = receipt.ID,
                        PAYMENT_TYPE = model.PAYMENT_TYPE_CODE,
                        PAYMENT_DESCRIPTION = PaymentType.NAME,
                        AMOUNT = model.PAID_AMOUNT,
                        CASHOUT = decimalZero,
                        CONS_AMOUNT = receipt.TOT_CON,
                        DISP_AMOUNT = model.PAID_AMOUNT - (receipt.TOT_CON ?? 0),
                        CHEQUE_NO = "",
                        BSB = "",
                        ACCOUNT_NO = "",
                        DRAWER = "",
                        CONS_BANKED = false,
                        DISP_BANKED = false,
                        EXPORTED = false,
                        TYRO_PROCESSED = false,
                        CHANGE = decimalZero,
                        ROUNDING = decimalZero,
                        GST_CONS = receipt.GST_CONS,
                        GST_DISP = receipt.GST_DISP,
                        GST = receipt.GST_TOTAL,
                        EXPORTED_C = false,
                        EXPORTED_D = false
                    });
                    await db.SaveChangesAsync().ConfigureAwait(false);

                    // Each outstanding item gets one rebate payment row tied to this receipt and
                    // payment, and its rebate is then marked as paid.
                    foreach (var item in InstitutionInvoiceItems)
                    {
                        // Takes the first rebate payment row for the item that has no receipt yet;
                        // only that one row is linked per item.
                        var rebatePayment = await this.db.INVOICE_REBATE_PAYMENTS
                            .FirstOrDefaultAsync(irp => irp.INVOICE_ITEM_ID == item.ID && irp.RECEIPT_ID == null)
                            .ConfigureAwait(false);

                        rebatePayment.DATE_EDITED = GetLanlazoAddEditDate();
                        rebatePayment.USER_EDITED = Username;
                        rebatePayment.RECEIPT_ID = receipt.ID;
                        rebatePayment.INSPAYCODE = institutionPayment.ID;
                        rebatePayment.PAYMENT_DATE = model.DATE_OF_PAYMENT ?? DateTime.Today;
                        // A null rebate or null paid amount counts as 0, as in the totals above.
                        // This must run before REBATE_PAID is overwritten below, because it
                        // records the outstanding part of the rebate, not the whole rebate.
                        rebatePayment.PAID_AMOUNT = (item.REBATE ?? 0) - (item.REBATE_PAID ?? 0);

                        item.DATE_EDITED = GetLanlazoAddEditDate();
                        item.USER_EDITED = Username;
                        // With REBATE_PAID equal to REBATE the item no longer meets the
                        // outstanding filter in ModelIsValid, so a later request finds no balance
                        // and fails with code 842 instead of paying the rebate again.
                        item.REBATE_PAID = item.REBATE;
                    }
                    // One save covers all item and rebate payment edits; Commit runs only when
                    // every earlier save succeeded.
                    await db.SaveChangesAsync().ConfigureAwait(false);
                    dbTransaction.Commit();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException ex) { error = ErrorGeneratorLocal.AppendDbValidationException(ex); dbTransaction.Rollback(); }
                catch (Exception ex) { error = ErrorGeneratorLocal.AppendDbSaveException(ex); dbTransaction.Rollback(); }
            }

            // Runs after both success and rollback, with the saved receipt's ID or the unsaved
            // receipt's default ID.
            return GetActionResult(receipt.ID, HttpMethodType.POST);
        }

        /// <summary>
        /// Checks run in a fixed order and return false at the first failure. Invoice and
        /// Institution must be loaded before the items query near the end, and PAID_AMOUNT is
        /// compared only after the balance is known.
        /// </summary>
        private async Task<bool> ModelIsValid(InstitutionReceiptModel model)
        {
            if (ValueIsMissing("INVOICE_ID", model.INVOICE_ID)) return false;
            // FindAsync returns null when no row has this key, which the next line reports as not
            // found.
            this.Invoice = await this.db.INVOICEs.FindAsync(model.INVOICE_ID).ConfigureAwait(false);
            if (ValueIsNotFound("INVOICE_ID", this.Invoice != null)) return false;

            if (ValueIsMissing("INSTITUTION_ID", model.INSTITUTION_ID)) return false;
            this.Institution = await db.INSTITUTIONS.FindAsync(model.INSTITUTION_ID).ConfigureAwait(false);
            if (ValueIsNotFound("INSTITUTION_ID", this.Institution != null)) return false;
            if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER)) return false;
            // Only existence is checked; the branch row itself is not kept.
            if (ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))))
                return false;

            if (ValueIsMissing("OPTOMETRIST_ID", model.OPTOMETRIST_ID)) return false;
            // A user with this ID but another USER_TYPE is treated the same as a missing user and
            // reported as not found.
            this.Optometrist = await db.USERS.Where(u => u.ID.Equals(model.OPTOMETRIST_ID) && u.USER_TYPE.Equals((long)UserType.Optometrist))
                .FirstOrDefaultAsync().ConfigureAwait(false);
            if (ValueIsNotFound("OPTOMETRIST_ID", Optometrist != null)) return false;

            if (ValueIsMissing("PAYMENT_TYPE_CODE", model.PAYMENT_TYPE_CODE)) return false;
            // An unknown code and a code whose type is not flagged IS_INSTITUTION_PAYMENT are both
            // reported as not allowed.
            using (var referenceCodeController = new StaticReferenceCodeController())
                PaymentType = referenceCodeController.GetPaymentTypes(model.PAYMENT_TYPE_CODE).FirstOrDefault();
            if (ValueIsNotAllowed("PAYMENT_TYPE_CODE", (PaymentType != null && PaymentType.IS_INSTITUTION_PAYMENT)))
                return false;

            if (ValueIsMissing("PATIENT_ID", model.PATIENT_ID)) return false;
            this.Patient = await db.PATIENTs.FindAsync(model.PATIENT_ID).ConfigureAwait(false);
            if (ValueIsNotFound("PATIENT_ID", this.Patient != null)) return false;

            // A null PATIENTID on the invoice is compared as 0.
            if (!model.PATIENT_ID.Equals(this.Invoice.PATIENTID ?? 0))
            {
                this.error = new ErrorMessageLocal { Code = "840", Message = "The PATIENT_ID does not match the ID on the Invoice" };
                return false;
            }
            // Only the date parts are compared, so any time earlier on today's date passes.
            if (model.DATE_OF_PAYMENT.HasValue && model.DATE_OF_PAYMENT.Value.Date > DateTime.Today)
            {
                this.error = new ErrorMessageLocal { Code = "841", Message = "The DATE_OF_PAYMENT cannot be a future date" };
                return false;
            }

            // Materialised with ToList so Post can sum and edit the same tracked entities.
            // Example: items with rebate 50 paid 0 and rebate 30 paid 30 keep only the first.
            this.InstitutionInvoiceItems = db.INVOICE_ITEMS
                .Where(ii => ii.INVOICEID == this.Invoice.ID
                             && ii.CHARGETO.Equals(this.Institution.IDENTIFIER)
                             && (ii.REBATE_PAID ?? 0) < (ii.REBATE ?? 0))
                .ToList();

            // Example: rebates 50 and 30 with paid 0 and 10 give a balance of 50 + 30 - 10 = 70.
            this.InstitutionInvoiceBalance = (this.InstitutionInvoiceItems.Sum(ii => ii.REBATE ?? 0) -
                                              this.InstitutionInvoiceItems.Sum(ii => ii.REBATE_PAID ?? 0));

            // Every selected item has paid below rebate, so the balance is positive whenever the
            // list is non-empty; it reaches 0 here only when no item is outstanding.
            if (this.InstitutionInvoiceBalance <= 0)
            {
                this.error = new ErrorMessageLocal { Code = "842", Message = "There's no outstanding Invoice amount for the Institution" };
                return false;
            }

            if (ValueIsMissing("AMOUNT_PAID", model.PAID_AMOUNT.ToString())) return false;
            // Partial or over-payments are rejected: with a balance of 70, an amount of 69.99 or
            // 70.01 fails with code 843.
            if (model.PAID_AMOUNT != InstitutionInvoiceBalance)
            {
                this.error = new ErrorMessageLocal { Code = "843", Message = "The AMOUNT_PAID does not match the outstanding invoice amount for the Institution" };
                return false;
            }
            if (ValueIsNotAllowed("AMOUNT_PAID", (model.PAID_AMOUNT > 0))) return false;

            return true;
        }

        /// <summary>
        /// Confirms a receipt with this key exists.
        /// </summary>
        internal override bool ResourceExists(long key) => db.RECEIPTS.Any(e => e.ID == key);
        /// <summary>
        /// Gives the receipt ID that the base controller uses for the record.
        /// </summary>
        internal override long GetRecordId(object record) => ((RECEIPT)record).ID;
    }
}
