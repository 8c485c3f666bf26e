/*
 * Entity for a contact lens with its barcode, description, GST flag and supplier codes, plus its
 * per-branch rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace SolneLia.Models
{
    /// <summary>
    /// Maps the class to the CONTACTLENSES table.
    /// </summary>
    [Table("CONTACTLENSES")]
    public class CONTACTLENS
    {
        /// <summary>
        /// Starts the branch collection empty rather than null.
        /// </summary>
        public CONTACTLENS()
        {
            CONTACTLENSES_BRANCH = new HashSet<CONTACTLENSES_BRANCH>();
        }

        public long ID { get; set; }
        public string BARCODE { get; set; }
        public string DESCRIPTION { get; set; }
        public bool? IS_GST { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }

        public virtual ICollection<CONTACTLENSES_BRANCH> CONTACTLENSES_BRANCH { get; set; }
    }
}
