/*
 * A receipt for a patient at a branch: payable, paid, change and GST amounts, the user, and when
 * and by whom it was added, with no edited fields.
 */
using System;

namespace SolneLia.Models
{
    public class PatientReceiptsModel
    {
        public long ID { get; set; }
        public long? PATIENT_ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? RECEIPT_DATE { get; set; }
        public decimal? PAYABLE { get; set; }
        public decimal? PAID { get; set; }
        public decimal? CHANGE { get; set; }
        public decimal? GST_TOTAL { get; set; }
        public string USER_IDENTIFIER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string USER_ADDED { get; set; }
    }
}
