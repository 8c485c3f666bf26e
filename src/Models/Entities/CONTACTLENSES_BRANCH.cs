namespace SolneLia.Models
{
    public class CONTACTLENSES_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
    }
}
