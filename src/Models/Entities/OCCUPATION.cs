/*
 * Maps an occupation lookup row holding a key and a NAME.
 */
using System;

namespace SolneLia.Models
{
    public class OCCUPATION
    {
        public long ID { get; set; }
        public string NAME { get; set; }
    }
}
