/*
 * Records a log text entry with its location, the user who added it and the time, against a
 * patient ID that may be null.
 */
using System;

namespace SolneLia.Models
{
    public class MARKETING_STATUS_LOG
    {
        public long ID { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string LOCATION { get; set; }
        public string LOG { get; set; }
        public long? PATIENT_ID { get; set; }
        public string USER_ADDED { get; set; }
    }
}
