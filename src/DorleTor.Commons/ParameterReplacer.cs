/*
 * Rewrites an expression so that one parameter is read as another; used by the And extension.
 */
using System.Linq.Expressions;

namespace DorleTor.Commons
{
    internal class ParameterReplacer : ExpressionVisitor
    {
        private readonly ParameterExpression _from;
        private readonly ParameterExpression _to;

        public ParameterReplacer(ParameterExpression from, ParameterExpression to)
        {
            _from = from;
            _to = to;
        }

        protected override Expression VisitParameter(ParameterExpression node) => node == _from ? _to : node;
    }
}
