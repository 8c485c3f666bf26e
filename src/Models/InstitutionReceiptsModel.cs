/*
 * Shapes an institution receipt: branch, payment date, paid amount, the rebate payments listed
 * with it, and audit fields.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class InstitutionReceiptsModel
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? DATE_OF_PAYMENT { get; set; }
        /// <summary>
        /// INSTITUTION_ID and PAID_AMOUNT are non-nullable here and default to 0, whereas
        /// InstitutionReceiptModel holds INSTITUTION_ID as nullable.
        /// </summary>
        public long INSTITUTION_ID { get; set; }
        public decimal PAID_AMOUNT { get; set; }
        /// <summary>
        /// REBATE_PAYMENTS is not initialised, so it is null unless set.
        /// </summary>
        public IEnumerable<InvoiceRebatePaymentsModel> REBATE_PAYMENTS { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
