namespace SolneLia.Models
{
    public class SPECFRAME_BRANCH
    {
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
    }
}
