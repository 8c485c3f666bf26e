/*
 * A search given as a list of And predicates and a list of OrPredicate alternatives.
 */
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class SensitiveSearchModel
    {
        public List<AndPredicate> And { get; set; }
        public List<OrPredicate> Or { get; set; }
    }
}
