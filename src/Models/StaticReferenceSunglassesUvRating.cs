namespace SolneLia.Models
{
    /// <summary>One of the UV ratings (lens categories) of sunglasses.</summary>
    public class StaticReferenceSunglassesUvRating
    {
        public long ID { get; set; }
        public string NAME { get; set; }
    }
}
