/*
 * A WinForms user control with a message label, an image label over the message's left end, and a
 * list box below. List items and selection pass straight through to the list box. The constructor
 * records the message label's designed position and size, so MessageImage can shift the label
 * right and narrow it by the image label's width.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.SidBuilder.Wizard
{
    public class ListBoxPanel : UserControl
    {
        private readonly Point _msgLblBaseLocation;
        private readonly Size _msgLblBaseSize;

        private Container _components;

        private ListBox _listBox;
        private Label _imageLabel;
        private Label _messageLabel;

        /// <summary>
        /// The base values must be read after InitializeComponent, which creates the label and sets
        /// its designed location and size.
        /// </summary>
        public ListBoxPanel()
        {
            InitializeComponent();
            _msgLblBaseLocation = _messageLabel.Location;
            _msgLblBaseSize = _messageLabel.Size;
        }
        protected override void Dispose( bool disposing )
        {
            if (disposing && _components != null)
                _components.Dispose();
            base.Dispose( disposing );
        }

        /// <summary>
        /// Layout is suspended while the controls are configured. The message label stretches with
        /// the width, and the list box stretches with both width and height.
        /// </summary>
        private void InitializeComponent()
        {
            _messageLabel = new Label();
            _listBox = new ListBox();
            _imageLabel = new Label();
            SuspendLayout();
            // 
            // _messageLabel
            // 
            _messageLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            _messageLabel.Location = new Point(15, 16);
            _messageLabel.Name = "_messageLabel";
            _messageLabel.Size = new Size(328, 34);
            _messageLabel.TabIndex = 7;
            _messageLabel.Text = "Message Text";
            // 
            // _listBox
            // 
            _listBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
            _listBox.FormattingEnabled = true;
            _listBox.HorizontalScrollbar = true;
            _listBox.Location = new Point(15, 63);
            _listBox.Name = "_listBox";
            _listBox.Size = new Size(328, 199);
            _listBox.TabIndex = 8;
            // 
            // _imageLabel
            // 
            _imageLabel.ImageAlign = ContentAlignment.TopLeft;
            _imageLabel.Location = new Point(20, 16);
            _imageLabel.Name = "_imageLabel";
            _imageLabel.Size = new Size(45, 32);
            _imageLabel.TabIndex = 9;
            // 
            // ListBoxPanel
            // 
            Controls.Add(_listBox);
            Controls.Add(_messageLabel);
            Controls.Add(_imageLabel);
            Name = "ListBoxPanel";
            Size = new Size(360, 264);
            ResumeLayout(false);
        }


        public string MessageText
        {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }

        public Image MessageImage
        {
            get { return _imageLabel.Image; }
            set
            {
                _imageLabel.Image = value;
                // Uses the image label's width, not the image's, so the shift happens even when
                // the image is null. With base X 15, base width 328 and an image label 45 wide,
                // Left becomes 60 and Width 283, and the right edge stays at 343.
                _messageLabel.Left  = _msgLblBaseLocation.X + _imageLabel.Width;
                _messageLabel.Width = _msgLblBaseSize.Width - _imageLabel.Width;
            }
        }

        /// <summary>
        /// Returns the list box's own collection, so callers add and remove items on it directly.
        /// </summary>
        public ListBox.ObjectCollection Items
        {
            get { return _listBox.Items; }
        }

        public ListBox.SelectedObjectCollection SelectedItems
        {
            get { return _listBox.SelectedItems; }
        }

        public object SelectedItem
        {
            get { return _listBox.SelectedItem; }
            set { _listBox.SelectedItem = value; }
        }

        public int SelectedIndex
        {
            get { return _listBox.SelectedIndex; }
            set { _listBox.SelectedIndex = value; }
        }

        public ListBox.SelectedIndexCollection SelectedIndices
        {
            get { return _listBox.SelectedIndices; }
        }
    }
}
