/*
 * Maps a minimal repair row: a patient ID, a cancelled flag and a collection date.
 */
using System;

namespace SolneLia.Models
{
    public class REPAIR
    {
        public long ID { get; set; }
        public long? PATIENTID { get; set; }
        public bool? CANCELLED { get; set; }
        public DateTime? COLLECTED_DATE { get; set; }
    }
}
