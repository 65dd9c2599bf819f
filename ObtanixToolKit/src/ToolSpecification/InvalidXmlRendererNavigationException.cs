/*
 * An Exception type with a parameterless constructor and a message constructor.
 */
using System;

namespace Obtanix.ToolKit.ToolSpecification
{
    internal class InvalidXmlRendererNavigationException : Exception
    {
        public InvalidXmlRendererNavigationException()
        {
        }

        public InvalidXmlRendererNavigationException(string s)
            : base(s)
        {
        }
    }
}
