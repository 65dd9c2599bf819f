using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The value box of a text row, with optional up/down buttons at its right edge that step the
    /// value by a small (fine) or a large (coarse) increment, a percentage of the value's range.
    /// A click on a button raises ButtonClick; the row does the stepping and the writing.
    /// </summary>
    public class SpinEditTextBox : TextBox
    {
        public enum ShowButtons
        {
            None,
            SmallInc,
            Both
        }

        public delegate void ButtonClickDelegate(object sender, SpinEditButtonClickEventArgs e);

        private const int ButtonWidth = 14;

        private readonly Button _fineUp = CreateButton("+");
        private readonly Button _fineDown = CreateButton("-");
        private readonly Button _coarseUp = CreateButton("++");
        private readonly Button _coarseDown = CreateButton("--");
        private ShowButtons _showButtons = ShowButtons.None;
        private bool _buttonsEnabled = true;

        public event ButtonClickDelegate ButtonClick;

        public SpinEditTextBox()
        {
            foreach (Button button in new[] { _fineDown, _fineUp, _coarseDown, _coarseUp })
            {
                button.Click += ButtonClicked;
                Controls.Add(button);
            }
            UpdateButtons();
        }

        public ShowButtons ShowUpDownButtons
        {
            get { return _showButtons; }
            set
            {
                _showButtons = value;
                UpdateButtons();
            }
        }

        /// <summary>
        /// The step of the coarse buttons, in percent of the value's range.
        /// </summary>
        public uint FastUpdateIncrement { get; set; } = 10;

        /// <summary>
        /// The step of the fine buttons, in percent of the value's range.
        /// </summary>
        public uint SlowUpdateIncrement { get; set; } = 1;

        /// <summary>
        /// Where the value starts inside the box: past its border (the buttons are at the right).
        /// </summary>
        public int PreferredValueComponentLeftEdge
        {
            get { return (Width - ClientSize.Width) / 2; }
        }

        public bool ButtonsEnabled
        {
            get { return _buttonsEnabled; }
            set
            {
                _buttonsEnabled = value;
                UpdateButtons();
            }
        }

        public new bool ReadOnly
        {
            get { return base.ReadOnly; }
            set
            {
                base.ReadOnly = value;
                UpdateButtons();
            }
        }

        private static Button CreateButton(string text)
        {
            Button button = new Button();
            button.Text = text;
            button.Width = ButtonWidth;
            button.Dock = DockStyle.Right;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.Font = new System.Drawing.Font(button.Font.FontFamily, 6f);
            button.TabStop = false;
            button.Cursor = Cursors.Default;
            return button;
        }

        private void UpdateButtons()
        {
            bool fine = _showButtons != ShowButtons.None;
            bool coarse = _showButtons == ShowButtons.Both;
            _fineUp.Visible = _fineDown.Visible = fine;
            _coarseUp.Visible = _coarseDown.Visible = coarse;
            foreach (Control button in Controls)
            {
                button.Enabled = _buttonsEnabled && !base.ReadOnly && Enabled;
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            UpdateButtons();
        }

        private void ButtonClicked(object sender, EventArgs e)
        {
            SpinEditButtonClickEventArgs.SpinEditButtons clicked =
                sender == _fineUp ? SpinEditButtonClickEventArgs.SpinEditButtons.FineUp :
                sender == _fineDown ? SpinEditButtonClickEventArgs.SpinEditButtons.FineDown :
                sender == _coarseUp ? SpinEditButtonClickEventArgs.SpinEditButtons.CoarseUp :
                SpinEditButtonClickEventArgs.SpinEditButtons.CoarseDown;
            ButtonClick?.Invoke(this, new SpinEditButtonClickEventArgs(clicked));
        }
    }

    /// <summary>
    /// Which button of a SpinEditTextBox was clicked.
    /// </summary>
    public class SpinEditButtonClickEventArgs : EventArgs
    {
        public enum SpinEditButtons
        {
            FineUp,
            FineDown,
            CoarseUp,
            CoarseDown
        }

        public SpinEditButtonClickEventArgs(SpinEditButtons buttonClicked)
        {
            ButtonClicked = buttonClicked;
        }

        public SpinEditButtons ButtonClicked { get; }
    }
}
