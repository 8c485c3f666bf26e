using System;

namespace SolneLia.Models
{
    public class INVOICE_REBATE_PAYMENTS
    {
        public long ID { get; set; }
    }
}
