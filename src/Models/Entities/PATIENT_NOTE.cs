/*
 * Keeps a dated note with a description for a patient and branch. NOTE_DATE is separate from
 * DATE_ADDED, so a note can carry a date other than the one on which it was entered.
 */
using System;

namespace SolneLia.Models
{
    public class PATIENT_NOTE
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string DESCRIPTION { get; set; }
        public string NOTE { get; set; }
        public DateTime? NOTE_DATE { get; set; }
        public long? PATIENTID { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
