using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// This interface is to be implemented by all
  /// descriptors and manually added to implementing
  /// descriptors' inscriptions.
  /// </summary>
  public interface IControlDescriptor : IDisposable
  {
        /// <summary>
        /// Specifies the location of the control on its parent.
        /// </summary>
        Point Location { get; set; }

        /// <summary>
        /// The same descriptor builds either a design-mode control or a runtime control, depending
        /// on isInDesignMode.
        /// </summary>
        Control CreateControl(
            bool isInDesignMode,
            IServiceProvider serviceProvider);

        /// <summary>
        /// The overload that takes a control copies from that control's current state; the other
        /// copies the descriptor alone.
        /// </summary>
        IControlDescriptor DeepCopy(
            Control control);

        IControlDescriptor DeepCopy();
    }
}
