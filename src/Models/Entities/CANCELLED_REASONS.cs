/*
 * Row pairing an ID with the text of a cancel reason.
 */
using System;

namespace SolneLia.Models
{
    public class CANCELLED_REASONS
    {
        public long ID { get; set; }
        public string REASON { get; set; }
    }
}
