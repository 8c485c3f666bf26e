/*
 * Holds one voucher type: its name, an optional amount and an optional expiry date.
 */
using System;

namespace SolneLia.Models
{
    public class VoucherTypesModel
    {
        public long ID { get; set; }
        public string VOUCHER_TYPE { get; set; }
        public decimal? AMOUNT { get; set; }
        public DateTime? EXPIRY_DATE { get; set; }
    }
}
