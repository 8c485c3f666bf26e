namespace SolneLia.Models
{
    public class StaticReferenceEyeSelection
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
