/*
 * Row recording a transaction against an appointment. It holds the transaction text and
 * description, the appointment's ID, type, comments, times and duration, the OPTOM_IDENTIFIER,
 * patient and branch, and who added it and when.
 */
using System;

namespace SolneLia.Models
{
    public class APPOINTMENT_TRANSACTIONS
    {
        public long ID { get; set; }
        public string APPOINTMENT_COMMENTS { get; set; }
        /// <summary>
        /// Nullable link by ID; no navigation property to APPOINTMENT is declared.
        /// </summary>
        public long? APPOINTMENT_ID { get; set; }
        public string APPOINTMENT_TYPE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string DESCRIPTION { get; set; }
        public int? DURATION { get; set; }
        public DateTime? FINISH_TIME { get; set; }
        public string OPTOM_IDENTIFIER { get; set; }
        public long? PATIENTID { get; set; }
        public DateTime? START_TIME { get; set; }
        public string TRANSACTION { get; set; }
        public string USER_ADDED { get; set; }
    }
}
