/*
 * Entity row for an examination. It holds patient and branch links, the exam date, time and
 * description, history and advice notes, completed and finalised flags, driving, consent and test
 * flags, recall, referral and retinal image flags, and add/edit audit data. Every field but ID is
 * nullable or a string.
 */
using System;

namespace SolneLia.Models
{
    public class EXAMINATION
    {
        public long ID { get; set; }
        public string ADVICE_MANAGEMENT_NOTE { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string COMPLAINT_NOTE { get; set; }
        public bool? COMPLETED { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public bool? DILATED_FUNDUS_INFORMED_CONSENT { get; set; }
        /// <summary>
        /// Three separate nullable driving flags; nothing here makes them exclusive.
        /// </summary>
        public bool? DOES_NOT_DRIVE { get; set; }
        public bool? DRIVES_WITHOUT_RX { get; set; }
        public bool? DRIVES_WITH_RX { get; set; }
        public DateTime? EXAM_DATE { get; set; }
        public string EXAM_DESCRIPTION { get; set; }
        /// <summary>
        /// The description is stored both as text and as a nullable EXAM_DESCRIPTION_ID, side by
        /// side.
        /// </summary>
        public long? EXAM_DESCRIPTION_ID { get; set; }
        /// <summary>
        /// A string, kept separate from the date in EXAM_DATE.
        /// </summary>
        public string EXAM_TIME { get; set; }
        public bool? ExamWRITER { get; set; }
        public string FAMILY_OCULAR_HISTORY_NOTE { get; set; }
        public bool? FINALISED { get; set; }
        public bool? FUSIONAL_RESERVES_AIDED { get; set; }
        public bool? FUSIONAL_RESERVES_UNAIDED { get; set; }
        public string GENERAL_HEALTH_NOTE { get; set; }
        public bool? NO_RAPD { get; set; }
        public string PAST_OCULAR_HISTORY_NOTE { get; set; }
        public long? PATIENT_ID { get; set; }
        public bool? PERRLA { get; set; }
        public bool? RECALL_DONE { get; set; }
        public bool? REFERRAL_DONE { get; set; }
        public bool? RETINAL_IMAGE_TAKEN { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
        public string USER_IDENTIFIER { get; set; }
    }
}
