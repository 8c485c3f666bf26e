namespace SolneLia.Models
{
    /// <summary>Barcode, description and quantity on hand of a stock item at one branch.</summary>
    public class StockItemBranch
    {
        public string Barcode { get; set; }
        public string Description { get; set; }
        public long Qty { get; set; }
    }
}
