/*
 * Maps a source lookup row holding a key and a NAME.
 */
using System;

namespace SolneLia.Models
{
    public class SOURCE
    {
        public long ID { get; set; }
        public string NAME { get; set; }
    }
}
