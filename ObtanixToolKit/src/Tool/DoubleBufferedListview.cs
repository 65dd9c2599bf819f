/*
 * A ListView subclass that switches on double buffering and transparent-back-colour support in its
 * constructor. It also owns a components container, which InitializeComponent creates and Dispose
 * releases.
 */
using System.ComponentModel;
using System.Windows.Forms;


namespace Obtanix.ToolKit.Tool
{
    public class DoubleBufferedListview : System.Windows.Forms.ListView
    {

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit dispose (disposing true), never from
            // the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Members

        private IContainer components;

        #endregion

        #region Constructors
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public DoubleBufferedListview()
        {
            InitializeComponent();
            // explicitly set double buffering
            this.DoubleBuffered = true;
            // required for transparent icons in DoubleBuffered mode
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        #endregion
    }

}
