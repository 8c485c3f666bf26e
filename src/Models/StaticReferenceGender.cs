namespace SolneLia.Models
{
    public class StaticReferenceGender
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
