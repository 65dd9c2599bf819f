using System;
using System.Linq.Expressions;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Names of properties given as lambdas (() => Title), so that a rename reaches them.
    /// </summary>
    public static class BindingHelper
    {
        /// <summary>
        /// The name of the member the lambda reads; a value type read as an object is looked
        /// through its conversion.
        /// </summary>
        public static string Name<T>(this Expression<Func<T>> expression)
        {
            Expression body = expression.Body;
            UnaryExpression conversion = body as UnaryExpression;
            if (conversion != null && conversion.NodeType == ExpressionType.Convert)
            {
                body = conversion.Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not read a member: " + expression);
            }
            return member.Member.Name;
        }
    }
}
