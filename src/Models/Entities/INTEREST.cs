/*
 * Row with only an ID and a NAME for an interest.
 */
using System;

namespace SolneLia.Models
{
    public class INTEREST
    {
        public long ID { get; set; }
        public string NAME { get; set; }
    }
}
