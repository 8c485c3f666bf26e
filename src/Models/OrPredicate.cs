/*
 * One alternative in a search: a property name, three typed predicates and nested And predicates,
 * each of which may be null.
 */
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class OrPredicate
    {
        public string PropertyName { get; set; }
        public StringPredicate StringPredicate { get; set; }
        public DoublePredicate DoublePredicate { get; set; }
        public DatePredicate DatePredicate { get; set; }
        public List<AndPredicate> And { get; set; }
    }
}
