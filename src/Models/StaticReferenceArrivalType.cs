namespace SolneLia.Models
{
    public class StaticReferenceArrivalType
    {
        public int ID { get; set; }
        public string NAME { get; set; }
    }
}
