/*
 * Maps a category lookup row holding only a key and an IDENTIFIER string.
 */
using System;

namespace SolneLia.Models
{
    public class ITEMCATEGORY
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
    }
}
