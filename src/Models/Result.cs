/*
 * Holds a single long ID, 0 when unset, and nothing else.
 */
namespace SolneLia.Models
{
    public class Result
    {
        public long ID { get; set; }
    }
}
