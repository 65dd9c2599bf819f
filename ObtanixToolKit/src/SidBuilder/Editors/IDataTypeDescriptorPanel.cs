/*
 * Internal panel contract that exposes only the IDataTypeDescriptor it holds.
 */
using System.Windows.Forms;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
    internal interface IDataTypeDescriptorPanel
    {
        IDataTypeDescriptor Descriptor { get; }
    }
}
