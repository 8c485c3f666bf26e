/*
 * Row with only an ID and an IDENTIFIER for an appointment type.
 */
using System;

namespace SolneLia.Models
{
    public class APPOINTMENT_TYPES
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
    }
}
