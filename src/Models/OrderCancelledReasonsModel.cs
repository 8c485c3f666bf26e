/*
 * A cancellation reason: numeric ID and its text.
 */
namespace SolneLia.Models
{
    public class OrderCancelledReasonsModel
    {
        public long ID { get; set; }
        public string REASON { get; set; }
    }
}
