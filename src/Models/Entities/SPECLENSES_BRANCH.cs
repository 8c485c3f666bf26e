namespace SolneLia.Models
{
    public class SPECLENSES_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
    }
}
