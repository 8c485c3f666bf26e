using System;

namespace SolneLia.Models
{
    public class FRAMECONSTRUCTION
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
    }
}
