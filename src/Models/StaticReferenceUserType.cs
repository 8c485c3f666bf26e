namespace SolneLia.Models
{
    public class StaticReferenceUserType
    {
        public int ID { get; set; }
        public string NAME { get; set; }
    }
}
