namespace SolneLia.Models
{
    public class CONTACTLENS_TINT_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
    }
}
