/*
 * Links one patient to one category by their IDs and, unlike PatientCategoryLinkModel, carries who
 * added or edited the link and when.
 */
using System;

namespace SolneLia.Models
{
    public class PatientCategoryLinksModel
    {
        public long ID { get; set; }
        public long PATIENT_ID { get; set; }
        public long PATIENT_CATEGORY_ID { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
