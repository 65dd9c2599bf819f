/*
 * A drop-down-list combo box that paints its own items and keeps its own copies of the read-only
 * flag, the enabled flag and the text. ReadOnly and Enabled both go through SetEnabledState, which
 * disables the base control when either one asks for it. This blocks input while the box is
 * read-only, yet the Enabled getter still returns the caller's value. OnDrawItem uses these fields
 * to choose colors and the string to paint, and Value and Enumeration fill the item list and
 * select from it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
	public class EnumComboBox : ComboBox
	{
		//-------------------------------------------------------------------------
		private Obtanix.Localize.LocalizedEnumeration _enumeration = null;
		//-------------------------------------------------------------------------
		bool _readonly;
		//-------------------------------------------------------------------------
		string _text;
		//-------------------------------------------------------------------------
		bool _enabled;
		//-------------------------------------------------------------------------
		public EnumComboBox()
		{
			// DropDownList stops the user from typing, and OwnerDrawFixed sends all item painting
			// through OnDrawItem below.
			this.DropDownStyle	= ComboBoxStyle.DropDownList;
			this.DrawMode		= System.Windows.Forms.DrawMode.OwnerDrawFixed;

            // Copies the base control's state into the fields so the getters return it before any
            // setter runs.
            _text               = base.Text;
            _enabled            = base.Enabled;
		}
		//-------------------------------------------------------------------------
        [DefaultValue(false)]
		public bool ReadOnly
		{
			set 
			{
				_readonly			= value;
                SetEnabledState();
                Invalidate();
			}
			get { return _readonly; }
		}
		//-------------------------------------------------------------------------
        public new bool Enabled
        {
            set 
            {
                _enabled            = value;
                SetEnabledState();
            }
            get { return _enabled; }
        }
        //-------------------------------------------------------------------------
        private void SetEnabledState()
        {
            // Read-only reuses the disabled state to block input, but the back color depends only
            // on the enabled flag, so an enabled read-only box keeps the window color.
            base.Enabled            = _enabled && !_readonly;
            BackColor               = (_enabled ? System.Drawing.SystemColors.Window : System.Drawing.SystemColors.Control);
        }
		//-------------------------------------------------------------------------
		public override	string Text
		{
			set
			{
				// The getter returns this copy, not base.Text, so the value set here is what the
				// read-only and no-selection drawing paths paint.
				_text				= value;
				base.Text			= value;
			}
			get {return _text;}
		}
		//-------------------------------------------------------------------------
		public HorizontalAlignment TextAlign{set;get;}
		//-------------------------------------------------------------------------
		protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
		{
			Color foreColor = e.ForeColor;
			Color backColor = e.BackColor;

            // Read-only items are painted with normal window text over the standard background
            // instead of grayed, even though the base control is disabled.
            if(_readonly)
            {
                e.DrawBackground();
                foreColor       = System.Drawing.SystemColors.WindowText;
            }
            else
            {
                if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled)
                {
                    foreColor       = System.Drawing.SystemColors.GrayText;
                    backColor       = System.Drawing.SystemColors.Control;
                }

                e.Graphics.FillRectangle(new System.Drawing.SolidBrush(backColor), e.Bounds);
            }

			string text;
			// Read-only always paints the stored Text. Otherwise, index -1 (no selection) paints
			// that text, with null shown as empty.
			if((e.Index < 0) && !_readonly)
			{
				text				= (_text == null) ? string.Empty : _text;
			}
			else
			{
				text				= _readonly ? _text:Items[e.Index].ToString();
			}

			{
				int left				= e.Bounds.X;
				
				if(this.TextAlign == System.Windows.Forms.HorizontalAlignment.Right)
				{
					SizeF size			= e.Graphics.MeasureString(text, this.Font, e.Bounds.Width);
					// Right alignment: for bounds from X 0 to 100 and a measured width of 37.6,
					// the floor is 37, so drawing starts at 63.
					left				= e.Bounds.Right - (int)Math.Floor(size.Width);
				}

				e.Graphics.DrawString(text, this.Font, new System.Drawing.SolidBrush(foreColor), left, e.Bounds.Y + 1);
			}			

			// Runs after the painting above, so DrawItem subscribers draw on top of it.
			base.OnDrawItem(e);
		}
		//-------------------------------------------------------------------------
		public object Value
		{
			set
			{
				// A null value, or one not in the list, clears the selection and is stored as
				// Text, so it still appears through the index -1 drawing path.
				int index				= (value == null) ? -1:Items.IndexOf(value);
                if (index >= 0)
                {
                    SelectedIndex       = index;
                }
                else
                {
                    SelectedIndex       = -1;
                    Text                = (value == null) ? string.Empty : value.ToString();
                }
            }
			get
			{
				return (SelectedItem == null) ? null:SelectedItem;
			}
		}
		//---------------------------------------------------------------------
		[Browsable(false)]
		public LocalizedEnumeration Enumeration
		{
			get {return _enumeration;}
			set
			{
				_enumeration				= value;

				Items.Clear();

				Items.AddRange(_enumeration.Elements);
			}
		}
		//---------------------------------------------------------------------
	}
}
