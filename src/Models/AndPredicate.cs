/*
 * One condition on PropertyName, holding a string, number or date predicate, plus an Or list of
 * alternatives.
 */
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class AndPredicate
    {
        public string PropertyName { get; set; }
        public StringPredicate StringPredicate { get; set; }
        public DoublePredicate DoublePredicate { get; set; }
        public DatePredicate DatePredicate { get; set; }
        public List<OrPredicate> Or { get; set; }
    }
}
