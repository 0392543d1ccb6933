/*
 * Joins two filter expressions with AndAlso into one lambda over the left one's parameter, so a
 * query translator sees a single plain predicate.
 */
using System;
using System.Linq.Expressions;

namespace DorleTor.Commons
{
    public static class ExpressionExtensions
    {
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var parameter = left.Parameters[0];
            var body = new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body), parameter);
        }
    }
}
