/*
 * Maps a lookup row with MULTI and SINGLE code strings and a DESCRIPTION.
 */
using System;

namespace SolneLia.Models
{
    public class SPECLENS_ADDON_LOOKUP
    {
        public long ID { get; set; }
        public string MULTI { get; set; }
        public string SINGLE { get; set; }
        public string DESCRIPTION { get; set; }
    }
}
