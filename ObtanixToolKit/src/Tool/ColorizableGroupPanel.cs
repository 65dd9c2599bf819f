using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// This control provides a group panel for other controls.  It allows the header text to be
	/// displayed in colors different from the panel itself.
	/// </summary>
	public partial class ColorizableGroupPanel : UserControl
	{

		/// <summary>
		/// Default constructor
		/// </summary>
		public ColorizableGroupPanel()
		{
			// Without this style, WinForms rejects a Transparent BackColor on this control.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			InitializeComponent();
		}

		/// <summary>
		/// This property sets the fill color of the header section of the group panel.
		/// </summary>
		public Color HeaderColor
		{
			// Header properties store nothing here. They pass straight through to the header
			// rectangle.
			get { return _headerRectangle.FillColor; }
			set { _headerRectangle.FillColor = value; }
		}

		/// <summary>
		/// Sets whether the header fill color has a gradcent.
		/// </summary>
		[DefaultValue(false)]
		public bool GradientFillHeader
		{
			// DefaultValue only tells the designer when to skip serializing the value. It does not
			// set the initial value.
			get { return _headerRectangle.GradientFill; }
			set { _headerRectangle.GradientFill = value; }
		}

		/// <summary>
		/// This property sets the text that appears in the header section of the group panel.
		/// </summary>
		public string HeaderText
		{
			get { return _headerRectangle.TextString; }
			set { _headerRectangle.TextString = value; }
		}

		/// <summary>
		/// This property sets the color of the text that appears in the header section
		/// of the group panel.
		/// </summary>
		public Color HeaderTextColor
		{
			get { return _headerRectangle.TextColor; }
			set { _headerRectangle.TextColor = value; }
		}

		/// <summary>
		/// This property sets the font of the text that appears in the header section
		/// of the group panel.
		/// </summary>
		public Font HeaderTextFont
		{
			get { return _headerRectangle.Font; }
			set { _headerRectangle.Font = value; }
		}

		/// <summary>
		/// This property sets the color of the border around the header section of
		/// the group panel.
		/// </summary>
		public Color HeaderBorderColor
		{
			get { return _headerRectangle.BorderColor; }
			set { _headerRectangle.BorderColor = value; }
		}

		/// <summary>
		/// This property sets the fill color of the main body of the group panel.
		/// </summary> 
		public Color FillColor
		{
			get { return _bodyRectangle.FillColor; }
			set
			{
				// The body cannot be transparent, even though the panel's own BackColor can be. An
				// ArgumentException leaves the current fill unchanged.
				if (value == Color.Transparent)
				{
					throw (new ArgumentException("This control does not support transparency."));
				}
				_bodyRectangle.FillColor = value; 
			}
		}

		/// <summary>
		/// This property sets the color of the border around the main body of the group panel.
		/// </summary>
		public Color BorderColor
		{
			get { return _bodyRectangle.BorderColor; }
			set { _bodyRectangle.BorderColor = value; }
		}


	}
}
