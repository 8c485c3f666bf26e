/*
 * Stores one supplier representative's contact details and rating. It is tied to a supplier only
 * through the plain nullable SUPPLIER_ID value, with no navigation property.
 */
using System;

namespace SolneLia.Models
{
    public class SUPPLIER_REP
    {
        public long ID { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public DateTime? DATE_EDITED { get; set; }
        public string EMAIL { get; set; }
        public string FIRST_NAME { get; set; }
        public string PHONE { get; set; }
        public long? RATING { get; set; }
        public long? SUPPLIER_ID { get; set; }
        public string SURNAME { get; set; }
        public string USER_ADDED { get; set; }
        public string USER_EDITED { get; set; }
    }
}
