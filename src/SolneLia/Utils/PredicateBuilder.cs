/*
 * Combines lambda filters into one expression tree that a LINQ provider can translate. True and
 * False are the seeds: x => true is neutral under AndAlso and x => false under OrElse, so an And
 * chain starts from True and an Or chain from False. Each And or Or keeps the first lambda's
 * parameter, so a long chain remains a single lambda over one parameter.
 */
using System;
using System.Linq.Expressions;

namespace SolneLia.Utils
{
    /// <summary>
    /// Builds filter expressions a condition at a time. And/Or put the second lambda's body over the
    /// first lambda's parameter (Entity Framework cannot translate Expression.Invoke).
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return x => true;
        }

        public static Expression<Func<T, bool>> False<T>()
        {
            return x => false;
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // AndAlso keeps the order: the first lambda's test comes before the rebound second
            // one, and the result reuses the first lambda's Parameters.
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, Rebind(second, first.Parameters[0])), first.Parameters);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(first.Body, Rebind(second, first.Parameters[0])), first.Parameters);
        }

        private static Expression Rebind<T>(Expression<Func<T, bool>> lambda, ParameterExpression parameter)
        {
            // Only the body is visited, because the new lambda built by And or Or supplies the
            // parameter.
            return new ParameterRebinder(lambda.Parameters[0], parameter).Visit(lambda.Body);
        }

        private class ParameterRebinder : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ParameterRebinder(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Matching is by reference, so only the second lambda's own parameter is swapped.
                // Any other ParameterExpression, such as one of a nested lambda, passes through
                // unchanged.
                return node == from ? to : base.VisitParameter(node);
            }
        }
    }
}
