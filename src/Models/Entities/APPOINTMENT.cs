/*
 * Row shape for an appointment: type, caption, comments, start and end dates, duration, branch,
 * patient and resource links, break, repeat, lock and SMS flags, and add/edit audit data. Every
 * field but ID is nullable or a string.
 */
using System;

namespace SolneLia.Models
{
    public class APPOINTMENT
    {
        public long ID { get; set; }
        public string APPOINTMENT_TYPE { get; set; }
        public int? APP_PROGRESS { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string CAPTION { get; set; }
        public string COMMENTS { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        /// <summary>
        /// DURATION, EVENTTYPE and OPTIONS are nullable ints, and no units or codes are defined
        /// here.
        /// </summary>
        public int? DURATION { get; set; }
        public DateTime? ENDDATE { get; set; }
        public int? EVENTTYPE { get; set; }
        public bool? IS_BREAK { get; set; }
        public bool? IS_REP_APP { get; set; }
        public bool? LOCK_APP { get; set; }
        public int? OPTIONS { get; set; }
        public long? PATIENTID { get; set; }
        public string RESID { get; set; }
        public bool? SMS_SENT { get; set; }
        public DateTime? STARTDATE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        public string USER_IDENTIFIER { get; set; }
    }
}
