using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using WinForms = System.Windows.Forms;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Hosts a NetworkSelectionView in a Windows Form.
    /// </summary>
    public class NetworkSelectionViewAdapter : ElementHost
    {
        /// <summary>
        /// Initializes the adapter by creating the NetworkSelectionView.
        /// </summary>
        public NetworkSelectionViewAdapter()
            : base()
        {
            // The casts below require the Child to stay a NetworkSelectionView.
            this.Child = new NetworkSelectionView();
        }

        /// <summary>
        /// Sets the data context of the hosted NetworkSelectionView.
        /// </summary>
        public object DataContext
        {
            // The value is forwarded to the hosted control so that its WPF bindings use it. The
            // property is write-only.
            set
            {
                ((UserControl)this.Child).DataContext = value;
            }
        }

        /// <summary>
        /// Gets or sets the Orientation of the hosted NetworkSelectionView.
        /// </summary>
        public WinForms.Orientation Orientation
        {
            get
            {
                // This maps between the WPF and Windows Forms Orientation enums. Anything other
                // than Horizontal maps to Vertical.
                return ((NetworkSelectionView)this.Child).Orientation == System.Windows.Controls.Orientation.Horizontal ? WinForms.Orientation.Horizontal : WinForms.Orientation.Vertical;
            }
            set
            {
                ((NetworkSelectionView)this.Child).Orientation = value == WinForms.Orientation.Horizontal ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;
            }
        }
    }
}
