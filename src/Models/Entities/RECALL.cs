/*
 * Maps a recall lookup row: an IDENTIFIER, a DESCRIPTION and an int? month count.
 */
using System;

namespace SolneLia.Models
{
    public class RECALL
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string DESCRIPTION { get; set; }
        public int? NO_MONTHS { get; set; }
    }
}
