/*
 * Shapes an examination for the Examinations API with flat note fields, completed and finalised
 * flags, audit fields and an Optometrist navigation.
 */
using System;

namespace SolneLia.Models
{
    public class ExaminationsModel
    {
        public long ID { get; set; }
        public long? PATIENT_ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string USER_IDENTIFIER { get; set; }
        /// <summary>
        /// Date and time are split: EXAM_DATE is a nullable DateTime and EXAM_TIME is a separate
        /// string. ExaminationModel instead uses an OData Date, and callers combining the two must
        /// parse the time.
        /// </summary>
        public DateTime? EXAM_DATE { get; set; }
        public string EXAM_TIME { get; set; }
        public string EXAM_DESCRIPTION { get; set; }
        public bool? COMPLETED { get; set; }
        public bool? FINALISED { get; set; }
        public string COMPLAINT_NOTE { get; set; }
        public string GENERAL_HEALTH_NOTE { get; set; }
        public string PAST_OCULAR_HISTORY_NOTE { get; set; }
        public string FAMILY_OCULAR_HISTORY_NOTE { get; set; }
        public string ADVICE_MANAGEMENT_NOTE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        /// <summary>Navigation: GET Examinations(key)/Optometrist (ExaminationsController.GetOptometrist).</summary>
        public OptometristsModel Optometrist { get; set; }
    }
}
