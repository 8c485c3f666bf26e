/*
 * Outcome of a batch: SUCCESS starts as true, and FAILED counts failed items, with their text in
 * ERRORS.
 */
namespace SolneLia.Models
{
    public class BatchResult
    {
        public bool SUCCESS { get; set; } = true;
        public int FAILED { get; set; }
        public string ERRORS { get; set; }
    }
}
