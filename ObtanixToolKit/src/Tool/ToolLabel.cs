using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Displays text in a tool.
    /// </summary>
	[Designer(typeof(ToolLabelDesigner))]
	public class ToolLabel : OrientableLabel
	{
		/// <summary>
		/// Default color taken from Control.DefaultForeColor when the type is initialized.
		/// </summary>
		public static readonly SerializableColor TextColorDefault = new SerializableColor(DefaultForeColor);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;
		private LocalizedString _text = null;

		public ToolLabel()
		{
			InitializeComponent();
            // Fixed 3 px margin on every side.
            Margin = new Padding(3);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_components != null)
				{
					_components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._components = new System.ComponentModel.Container();
		}

		#region Properties

		[Category("Appearance")]
        [DisplayName("Text")]
        public LocalizedString LocalizedText
        {
            get { return _text; }
            set
            {
                _text = value;
                // The value must not be null, because ToString is called on it. Text receives its
                // string form at the time of assignment.
                Text = value.ToString();
                LocalizedTextChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Appearance")]
        [DisplayName("Text Color")]
		[Description("Color of the label text.")]
        [SystemColorName(KnownColor.ControlText)]
		public SerializableColor TextColor
        {
            // Each read returns a new wrapper, so a color change only takes effect through the
            // setter.
            get { return new SerializableColor(ForeColor); }
            set 
            {
                ForeColor = value.DrawingColor;
                TextColorChanged?.Invoke(this, new EventArgs());
            }
        }
		
		[Category("Appearance")]
		[DisplayName("Text Alignment")]
		[Description("Determines the position of the text within the label.")]
		public override ContentAlignment TextAlign
		{
			get { return base.TextAlign; }
			set { base.TextAlign = value; }
		}
		#endregion
		
		#region Change events

		/// <summary>
		/// The localized text has changed.
		/// </summary>
		public event EventHandler LocalizedTextChanged;

		/// <summary>
		/// The text color has changed.
		/// </summary>
		public event EventHandler TextColorChanged;
		#endregion
	}
}
