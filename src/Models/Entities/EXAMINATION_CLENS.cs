/*
 * Row linking to an examination by a nullable EXAM_ID, with who added it and when.
 */
using System;

namespace SolneLia.Models
{
    public class EXAMINATION_CLENS
    {
        public long ID { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public long? EXAM_ID { get; set; }
        public string USER_ADDED { get; set; }
    }
}
