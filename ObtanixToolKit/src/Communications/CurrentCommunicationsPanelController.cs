using System;
using System.Windows.Forms;
using System.Timers;
using System.Drawing;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Controls the showing and hiding of the Current Communications control.
    /// </summary>
    class CurrentCommunicationsPanelController
    {
        #region Private variables

        // Our panel that is controlled
        private CurrentCommunicationsPanel _currentCommunicationsPanel;

        // Top side button that shows and hides our panel
        private ToolStripButton _communicationsButton;

        // Control that owns this panel.
        private Control _panelOwner;

        // Timer used to show and hide the panel
        private System.Timers.Timer _showHideTimer = new System.Timers.Timer(10);

        // Timer used to delay the hiding of the panel
        private System.Timers.Timer _delayTimer = new System.Timers.Timer(3000);

        // Increments that the new height should be changed each time the timer ticks
        private int _sizeIncrement;

        // The value of the new panel height
        private int _newPanelHeight;

        // What the final height of the panel should be after it is shown or hidden
        private int _finalPanelHeight;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="currentCommunicationsPanel">The Current Communications control to be shown or hidden</param>
        /// <param name="panelOwner">Control that owns the panel.</param>
        /// <param name="communicationsButton">The button which shows and hides this communications panel</param>
        public CurrentCommunicationsPanelController(CurrentCommunicationsPanel currentCommunicationsPanel, Control panelOwner,
            ToolStripButton communicationsButton)
        {
            // Both timers run on the owner's UI thread through SynchronizingObject, so the
            // handlers can touch the controls directly.
            _currentCommunicationsPanel = currentCommunicationsPanel;
            _communicationsButton = communicationsButton;
            _panelOwner = panelOwner;

            // With AutoReset off each tick restarts the timer itself, so ticks never overlap and
            // the animation stops once the handler declines to restart.
            _showHideTimer.AutoReset = false;
            _showHideTimer.Elapsed += new ElapsedEventHandler(_showHideTimer_Elapsed);
            _showHideTimer.SynchronizingObject = panelOwner;
 
            _delayTimer.AutoReset = false;
            _delayTimer.Elapsed += new ElapsedEventHandler(_delayTimer_Elapsed);
            _delayTimer.SynchronizingObject = panelOwner;
        }

        #region Public methods

        /// <summary>
        /// Starts the timer used to show the panel.
        /// </summary>
        public void ShowPanel()
        {
            // Already shown means already in the owner's controls, so a second call does not
            // restart the animation.
            if (_panelOwner.Controls.Contains(_currentCommunicationsPanel))
                return;

            _communicationsButton.Visible = true;
            _communicationsButton.Checked = true;

            _panelOwner.SuspendLayout();
            _newPanelHeight = 0;
            // Grows 15 pixels per tick up to 195, so a show takes 13 ticks of about 10 ms each.
            _sizeIncrement = 15;
            _finalPanelHeight = 195;

            // The panel sits 5 pixels in from each side and its bottom edge rests on top of the
            // button's tool strip; the height starts at 0.
            _currentCommunicationsPanel.Bounds = new Rectangle(5, _panelOwner.ClientSize.Height - _communicationsButton.Owner.Height - _newPanelHeight,
                _panelOwner.ClientSize.Width - 10, _newPanelHeight);

            _currentCommunicationsPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

            _panelOwner.Controls.Add(_currentCommunicationsPanel);
            _currentCommunicationsPanel.BringToFront();

            // Passing false avoids an immediate layout; the bounds set above are already final for
            // this step.
            _panelOwner.ResumeLayout(false);

            _showHideTimer.Start();
        }

        /// <summary>
        /// Starts the timer used to hide the panel.
        /// </summary>
        /// <param name="delay">
        /// If true, the timer delay will be started before the hiding of the panel begins.
        /// If false, the hiding of the panel will start immediately.
        /// </param>
        public void HidePanel(bool delay)
        {
            if (delay)
            {
                // Waits 3 seconds before the shrink begins; HidePanel then checks again whether
                // the panel is still shown.
                _delayTimer.Start();
                return;
            }
            HidePanel();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Hides the panel.
        /// </summary>
        private void HidePanel()
        {
            // Nothing to hide if the panel was never added or was already removed.
            if (!_panelOwner.Controls.Contains(_currentCommunicationsPanel))
                return;

            // Starts from the current height so a hide during a show shrinks from wherever the
            // growth had reached.
            _newPanelHeight = _currentCommunicationsPanel.Height;
            _sizeIncrement = -15;
            _finalPanelHeight = 0;
            _showHideTimer.Start();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Callback method for the show/hide timer.
        /// Grows or shrinks the panel by one step until its final height is reached.
        /// </summary>
        /// <param name="sender">The show/hide timer.</param>
        /// <param name="e">Not used.</param>
        void _showHideTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Update the panel height value
            _newPanelHeight += _sizeIncrement;

            // Clamps at zero so a height that is not a multiple of 15 still reaches exactly 0 when
            // hiding.
            _newPanelHeight = Math.Max(_newPanelHeight, 0);

            // Tell the panel to resize, the last step included
            _currentCommunicationsPanel.Bounds = new Rectangle(5, _panelOwner.ClientSize.Height - _communicationsButton.Owner.Height - _newPanelHeight,
            _panelOwner.ClientSize.Width - 10, _newPanelHeight);
            _currentCommunicationsPanel.Refresh();

            // Determine if the final height has been reached
            if (_newPanelHeight != _finalPanelHeight)
            {
                _showHideTimer.Start();
            }
            else if (_finalPanelHeight == 0)
            {
                // Removal once fully shrunk is what lets ShowPanel add the panel again.
                _panelOwner.Controls.Remove(_currentCommunicationsPanel);
                _communicationsButton.Checked = false;
            }
        }

        /// <summary>
        /// Callback method for the delay timer.
        /// Starts hiding the panel.
        /// </summary>
        /// <param name="sender">The delay timer.</param>
        /// <param name="e">Not used.</param>
        void _delayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            HidePanel();
        }

        #endregion
    }
}
