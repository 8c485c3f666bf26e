namespace SolneLia.Models
{
    /// <summary>One of the gender codes of frames and sunglasses.</summary>
    public class StaticReferenceStockItemGender
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
