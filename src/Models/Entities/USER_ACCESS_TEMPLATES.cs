using System;

namespace SolneLia.Models
{
    public class USER_ACCESS_TEMPLATES
    {
        public long ID { get; set; }
    }
}
