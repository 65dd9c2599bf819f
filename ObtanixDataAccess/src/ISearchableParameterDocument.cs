using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A parameter document that can be searched by value.
    /// </summary>
    public interface ISearchableParameterDocument : IParameterDocument
    {
        /// <summary>
        /// Returns the values of the named parameter that match the regular expression.
        /// </summary>
        string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName);
    }
}
