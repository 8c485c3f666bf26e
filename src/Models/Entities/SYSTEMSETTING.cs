namespace SolneLia.Models
{
    public class SYSTEMSETTING
    {
        public long ID { get; set; }
        public double? TAXRATE { get; set; }
    }
}
