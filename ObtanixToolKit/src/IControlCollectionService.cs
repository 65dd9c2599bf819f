using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// This interface reprsents a service interface for doing operations relative to a control collection.
    /// </summary>
    public interface IControlCollectionService
    {
        /// <summary>
        /// Selects the next control.
        /// </summary>
        /// <param name="selectionService">The selection service.</param>
        void SelectNextControl(ISelectionService selectionService);

        /// <summary>
        /// Brings the selected control to the front of the stack.
        /// </summary>
        /// <param name="selection">The selected control.</param>
        void BringToFront(Control selection);

        /// <summary>
        /// Sends the selected control to the back of the stack.
        /// </summary>
        /// <param name="selection">The selected control.</param>
        void SendToBack(Control selection);
    }
}
