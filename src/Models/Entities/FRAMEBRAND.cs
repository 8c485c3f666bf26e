/*
 * Entity for a frame brand: identifier, supplier identifier, catalogue and download flags, and
 * add/edit audit data.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    /// <summary>
    /// Maps the class to the FRAMEBRANDS table.
    /// </summary>
    [Table("FRAMEBRANDS")]
    public class FRAMEBRAND
    {
        public long ID { get; set; }
        public bool? CATALOGUE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public bool? DOWNLOAD { get; set; }
        public string IDENTIFIER { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
