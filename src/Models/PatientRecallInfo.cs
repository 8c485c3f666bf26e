/*
 * The run date, sent date and channel of one recall, keyed by ID.
 */
using System;

namespace SolneLia.Models
{
    public class PatientRecallInfo
    {
        public long ID { get; set; }
        public DateTime? DATE_RUN { get; set; }
        public DateTime? DATE_SENT { get; set; }
        public string SENT_VIA { get; set; }
    }
}
