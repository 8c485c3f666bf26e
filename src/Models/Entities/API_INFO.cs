/*
 * Row holding a name and an API version string, with who last edited it and when.
 */
using System;

namespace SolneLia.Models
{
    public class API_INFO
    {
        public long ID { get; set; }
        public string NAME { get; set; }
        public string API_VERSION { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
