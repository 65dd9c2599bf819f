using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Control and parameter references for a drag operation.
    /// </summary>
    class DragDropComponentsService
    {
        /// <summary>
        /// Get or sets the controls and parameters references of a drag operation.
        /// </summary>
        public ICollection DragComponents
        {
            get { return _dragComponents; }
            set { _dragComponents = value; }
        }


        #region Private Fields

        /// <summary>
        /// Holds the reference last assigned, not a copy. It is null until set.
        /// </summary>
        ICollection _dragComponents;

        #endregion
    }
}
