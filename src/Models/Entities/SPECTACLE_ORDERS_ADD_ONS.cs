/*
 * Records one add-on line, by barcode and description, against a spectacle order that is
 * identified only by the plain SPECTACLE_ORDER_ID value.
 */
using System;

namespace SolneLia.Models
{
    public class SPECTACLE_ORDERS_ADD_ONS
    {
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public DateTime? DATE_ADDED { get; set; }
        public string DESCRIPTION { get; set; }
        public long? SPECTACLE_ORDER_ID { get; set; }
        public string USER_ADDED { get; set; }
    }
}
