using System;

namespace SolneLia.Models
{
    public class HEALTH_FUNDS
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
    }
}
