using System.Collections.Generic;
using Common.ReferenceData;
using SolneLia.Controllers;

namespace SolneLia.Models
{
    /// <summary>A change of one stock item; each entry of Changes becomes one STOCK_TRANSACTIONS row.</summary>
    public class StockItemTransaction
    {
        public string UserAdded { get; set; }
        public string TransactionType { get; set; }
        public StockType StockType { get; set; }
        public long StockId { get; set; }
        public string Barcode { get; set; }
        public List<TransactionDescription> Changes { get; set; }
        public string Location { get; set; }
        public long? LocationId { get; set; }
    }
}
