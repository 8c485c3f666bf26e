/*
 * Holds three optional dates: an exact match, a lower bound and an upper bound.
 */
using System;

namespace SolneLia.Models
{
    public class DatePredicate
    {
        public DateTime? EqualsVal { get; set; }
        public DateTime? GreaterOrEqualVal { get; set; }
        public DateTime? LessOrEqualVal { get; set; }
    }
}
