/*
 * Holds an optional exact double and a list of values that stays null until set.
 */
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class DoublePredicate
    {
        public double? EqualsVal { get; set; }
        public List<double> InVals { get; set; }
    }
}
