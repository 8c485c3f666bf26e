using System;

namespace SolneLia.Models
{
    public class PatientRecallModel
    {
        /// <summary>The key of the PatientRecall entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public DateTime? DATE_RUN { get; set; }
        public DateTime? DATE_SENT { get; set; }
        public string SENT_VIA { get; set; }
    }
}
