/*
 * Row with only an ID and an IDENTIFIER for an institution.
 */
using System;

namespace SolneLia.Models
{
    public class INSTITUTION
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
    }
}
