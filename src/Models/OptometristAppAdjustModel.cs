/*
 * A dated adjustment for a branch; start and finish are free text the type never parses, and
 * INACTIVE is nullable.
 */
using System;

namespace SolneLia.Models
{
    public class OptometristAppAdjustModel
    {
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? ADJUST_DATE { get; set; }
        public string ADJUST_START { get; set; }
        public string ADJUST_FINISH { get; set; }
        public bool? INACTIVE { get; set; }
    }
}
