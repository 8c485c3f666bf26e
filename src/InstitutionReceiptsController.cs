/*
 * Serves institution receipts read-only over OData. Each receipt is joined to its institution to
 * expose the institution's numeric ID, and carries a nested list of its invoice rebate payments.
 */
using SolneLia.Models;
using Common.Utils.Http;
using System.Linq;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class InstitutionReceiptsController : BaseODataController
    {
        // GET InstitutionReceipts
        public IQueryable<InstitutionReceiptsModel> GetInstitutionReceipts()
        {
            AuthenticateUser(ApiResource.InstitutionReceipts, HttpMethodType.GET);

            // The inner join on the institution's IDENTIFIER string drops any receipt whose
            // INSTITUTION_IDENTIFIER matches no institution.
            return from r in db.RECEIPTS
                   join i in db.INSTITUTIONS on r.INSTITUTION_IDENTIFIER equals i.IDENTIFIER
                   select new InstitutionReceiptsModel
                   {
                       // RECEIPT_DATE is exposed as DATE_OF_PAYMENT, a null PAID becomes 0, and
                       // REBATE_PAYMENTS holds the rebate payment rows whose RECEIPT_ID equals
                       // this receipt's ID.
                       ID = r.ID,
                       DATE_ADDED = r.DATE_ADDED,
                       DATE_EDITED = r.DATE_EDITED,
                       BRANCH_IDENTIFIER = r.BRANCH_IDENTIFIER,
                       DATE_OF_PAYMENT = r.RECEIPT_DATE,
                       INSTITUTION_ID = i.ID,
                       PAID_AMOUNT = r.PAID ?? 0,
                       REBATE_PAYMENTS = from irp in db.INVOICE_REBATE_PAYMENTS
                                         where irp.RECEIPT_ID == r.ID
                                         select new InvoiceRebatePaymentsModel
                                         {
                                             // Null invoice, invoice item, patient and amount
                                             // values become 0 in the nested payment models.
                                             ID = irp.ID,
                                             INVOICE_ID = irp.INVOICE_ID ?? 0,
                                             INVOICE_ITEM_ID = irp.INVOICE_ITEM_ID ?? 0,
                                             PAID_AMOUNT = irp.PAID_AMOUNT ?? 0,
                                             PATIENT_ID = irp.PATIENT_ID ?? 0
                                         },
                       USER_ADDED = r.USER_ADDED,
                       USER_EDITED = r.USER_EDITED
                   };
        }
    }
}
