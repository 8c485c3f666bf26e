using System;

namespace SolneLia.Models
{
    public class USERACCESS
    {
        public long ID { get; set; }
    }
}
