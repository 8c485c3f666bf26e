/*
 * A source entry: an ID and its name.
 */
namespace SolneLia.Models
{
    public class SourcesModel
    {
        public long ID { get; set; }
        public string NAME { get; set; }
    }
}
