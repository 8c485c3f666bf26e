/*
 * Records a one-date change to a user's hours at a branch, with start and finish as strings and an
 * INACTIVE flag.
 */
using System;

namespace SolneLia.Models
{
    public class USER_APP_ADJUST
    {
        public long ID { get; set; }
        public DateTime? ADJUST_DATE { get; set; }
        public string ADJUST_FINISH { get; set; }
        public string ADJUST_START { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public bool? INACTIVE { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_IDENTIFIER { get; set; }
    }
}
