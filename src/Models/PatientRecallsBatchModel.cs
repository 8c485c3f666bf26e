using System.Collections.Generic;

namespace SolneLia.Models
{
    public class PatientRecallsBatchModel
    {
        /// <summary>The key of the PatientRecallsBatch entity set; a batch has no record of its own.</summary>
        public long ID { get; set; }
        public List<PatientRecallInfo> PATIENT_RECALLS { get; set; }
    }
}
