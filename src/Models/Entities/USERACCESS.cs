/*
 * Grants one user an ACCESS level for one screen code, linking to the user only by the plain
 * USERID number.
 */
using System;

namespace SolneLia.Models
{
    public class USERACCESS
    {
        public long ID { get; set; }
        public long USERID { get; set; }
        public string SCREENCODE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string USER_ADDED { get; set; }
        public int? ACCESS { get; set; }
    }
}
