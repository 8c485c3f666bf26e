/*
 * Pairs a frame material identifier with its name.
 */
namespace SolneLia.Models
{
    public class FrameMaterialsModel
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string NAME { get; set; }
    }
}
