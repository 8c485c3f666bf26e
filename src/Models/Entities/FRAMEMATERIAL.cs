using System;

namespace SolneLia.Models
{
    public class FRAMEMATERIAL
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
    }
}
