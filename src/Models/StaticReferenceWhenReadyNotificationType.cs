namespace SolneLia.Models
{
    public class StaticReferenceWhenReadyNotificationType
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
    }
}
