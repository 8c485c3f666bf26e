/*
 * Holds one contact method with flags for the kinds of patient contact it may be chosen for;
 * StaticReferenceCodeController builds the fixed list of them.
 */
namespace SolneLia.Models
{
    public class StaticReferenceContactMethod
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
        public bool IS_APPOINTMENTS { get; set; }
        public bool IS_MARKETING { get; set; }
        public bool IS_ORDERCOLL { get; set; }
        public bool IS_RECALLINT { get; set; }
        public bool IS_RECALLSUB { get; set; }
        public bool IS_TELEPHONE { get; set; }
    }
}
