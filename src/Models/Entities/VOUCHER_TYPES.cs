using System;

namespace SolneLia.Models
{
    public class VOUCHER_TYPES
    {
        public long ID { get; set; }
    }
}
