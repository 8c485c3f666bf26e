/*
 * An invoice summary for a patient: sale date, total and EXPORTED flag, each nullable.
 */
using System;

namespace SolneLia.Models
{
    public class PatientInvoicesModel
    {
        public long ID { get; set; }
        public long? PATIENT_ID { get; set; }
        public DateTime? SALE_DATE { get; set; }
        public decimal? TOTAL { get; set; }
        public bool? EXPORTED { get; set; }
    }
}
