/*
 * One row of a parameter group, with widths, a settable identifier, the parameter name, a
 * continuous-update flag and resize listeners. PreferredValueComponentLeftEdge is read-only and
 * ValueComponentLeftEdge is settable, so a caller can read each row's preference and then assign
 * the edge it uses.
 */
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    public interface IParameterGroupRow
    {
        int MinimumWidth { get; }
        int ValueComponentLeftEdge { get; set; }
        int PreferredValueComponentLeftEdge { get; }
        int PreferredWidth { get; }

        LocalizedString Identifier { get; set; }
        ParameterName ParameterName { get; }

        bool UpdateContinuously { get; set; }

        void AddRowResizeRequestListener(
            RowResizeRequestListener listener);

        void RemoveRowResizeRequestListener(
            RowResizeRequestListener listener);
    }
}
