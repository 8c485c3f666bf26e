/*
 * A recall as sent, with the same fields as PatientRecallsModel except that it adds DESCRIPTION
 * and has no DATE_DUE.
 */
using System;

namespace SolneLia.Models
{
    public class SentRecallsModel
    {
        public long ID { get; set; }
        public long? PATIENT_ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string IDENTIFIER { get; set; }
        public string DESCRIPTION { get; set; }
        public string RECALL_TYPE { get; set; }
        public string RECALL_COMMENT { get; set; }
        /// <summary>
        /// NO_MONTHS is a nullable int, so an unset count stays null, not 0 as in RecallTypesModel.
        /// </summary>
        public int? NO_MONTHS { get; set; }
        public DateTime? DATE_RUN { get; set; }
        public DateTime? DATE_SENT { get; set; }
        public string SENT_VIA { get; set; }
        /// <summary>
        /// SUB_RECALL_ID holds another recall's ID when one is linked.
        /// </summary>
        public long? SUB_RECALL_ID { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
