/*
 * Internal descriptor contract with a settable Name and InvokeParameterDescriptor. Validate
 * reports into IUserMessages, UsingInvokeParameter is checked per parameter name, and Write emits
 * output through an XmlTextWriter together with a SidFileWriter.
 */
using Obtanix.Sid;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.SidWriter;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    internal interface IFunctionDescriptor
    {
        SpecItemDescriptor InvokeParameterDescriptor { get; set; }
        ParameterName Name { get; set; }

        void Validate(
            IUserMessages messages);

        bool UsingInvokeParameter(
            string parameterName);

        void Write(
            XmlTextWriter fileWriter,
            SidFileWriter sidFileWriter);
    }
}
