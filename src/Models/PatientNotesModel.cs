/*
 * A patient note with branch, date, description and text, plus audit fields; unlike
 * PatientNoteModel, its NOTE_DATE is a DateTime? that can carry a time of day, and PATIENT_ID is
 * nullable.
 */
using System;

namespace SolneLia.Models
{
    public class PatientNotesModel
    {
        public long ID { get; set; }
        public long? PATIENT_ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? NOTE_DATE { get; set; }
        public string DESCRIPTION { get; set; }
        public string NOTE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
