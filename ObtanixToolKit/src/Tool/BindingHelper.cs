using System;
using System.Linq.Expressions;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The name of the property (or field) a lambda reads, e.g. "Title" for () => panel.Title, so
    /// property names given to designers and notifications follow renames.
    /// </summary>
    public static class BindingHelper
    {
        public static string Name(this Expression<Func<object>> expression)
        {
            return GetMemberExpression(expression).Member.Name;
        }

        public static string Name<T>(Expression<Func<T>> expression)
        {
            return GetMemberExpression(expression).Member.Name;
        }

        /// <summary>
        /// The member read; a value type read as object comes boxed (a conversion around it).
        /// </summary>
        public static MemberExpression GetMemberExpression(LambdaExpression expression)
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
                throw new ArgumentException("The expression does not read a member.", "expression");
            }
            return member;
        }
    }
}
