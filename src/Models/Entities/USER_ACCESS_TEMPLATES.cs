/*
 * Gives the ACCESS level for a screen code per user type, with no audit fields.
 */
using System;

namespace SolneLia.Models
{
    public class USER_ACCESS_TEMPLATES
    {
        public long ID { get; set; }
        public long USER_TYPE { get; set; }
        public string SCREENCODE { get; set; }
        public int? ACCESS { get; set; }
    }
}
