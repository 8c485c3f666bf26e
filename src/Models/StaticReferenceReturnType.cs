namespace SolneLia.Models
{
    public class StaticReferenceReturnType
    {
        public int ID { get; set; }
        public string NAME { get; set; }
    }
}
