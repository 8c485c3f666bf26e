namespace SolneLia.Models
{
    public class SPECTACLELENS_TINT_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
    }
}
