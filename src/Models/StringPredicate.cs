/*
 * Holds one string test: equality, substring, or membership in a list of values.
 */
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class StringPredicate
    {
        public string EqualsVal { get; set; }
        public string ContainsVal { get; set; }
        public List<string> InVals { get; set; }
    }
}
