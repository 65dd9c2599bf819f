/*
 * Combo box that paints its own items: each item gets its background filled, then either its text
 * or, for the Not unary operator, a horizontal line, before the base class finishes. DisabledColor
 * and AutoColorScheme choose the colors used while disabled, and changing either one repaints the
 * control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    public class LogicManagerComboBox : ComboBox
    {
        private System.ComponentModel.Container _components;

        private Color _disabledColor = System.Drawing.SystemColors.Control;
        private bool _autoColorScheme = true;

        public LogicManagerComboBox()
            : base()
        {
            InitializeComponent();
            // Without OwnerDrawFixed the OnDrawItem override is never called and the default
            // renderer paints the items.
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null)
                    _components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
        }

        #endregion

        public Color DisabledColor
        {
            get
            {
                return this._disabledColor;
            }
            set
            {
                this._disabledColor = value;
                this.Invalidate();
            }
        }

        public bool AutoColorScheme
        {
            get
            {
                return this._autoColorScheme;
            }
            set
            {
                this._autoColorScheme = value;
                this.Invalidate();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Color clientFontColor = e.ForeColor;
            Color clientColor = e.BackColor;

            // While disabled with AutoColorScheme off, the background becomes DisabledColor and
            // the text keeps e.ForeColor. With it on, the Control/GrayText pair is used only while
            // DisabledColor is still SystemColors.Control; otherwise e's own colors stay.
            if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled)
            {
                if (!this.AutoColorScheme)
                    clientColor = this._disabledColor;
                else if (this._disabledColor.Equals(System.Drawing.SystemColors.Control))
                {
                    clientColor = SystemColors.Control;
                    clientFontColor = SystemColors.GrayText;
                }
            }
            
            e.Graphics.FillRectangle(new SolidBrush(clientColor), e.Bounds);

            // A negative index, such as an empty edit area, gets only the background fill.
            if (e.Index < 0)
            {
                base.OnDrawItem(e);
                return;
            }
            // Not is drawn as a line across the vertical middle of the item: for Bounds.Y 20 and
            // Height 16, the line runs at y 28 from the left edge to the right edge.
            if (this.Items[e.Index] is Obtanix.DataAccess.LogicManagerValue.UnaryOperator &&
                (Obtanix.DataAccess.LogicManagerValue.UnaryOperator)this.Items[e.Index] == Obtanix.DataAccess.LogicManagerValue.UnaryOperator.Not)
                e.Graphics.DrawLine(new Pen(clientFontColor), new PointF(e.Bounds.Left, e.Bounds.Height / 2 + e.Bounds.Y), 
                    new PointF(e.Bounds.Right, e.Bounds.Height / 2 + e.Bounds.Y));
            else
                e.Graphics.DrawString(this.Items[e.Index].ToString(), this.Font, new SolidBrush(clientFontColor), e.Bounds.X, e.Bounds.Y + 1);
            base.OnDrawItem(e);
        }
    }
}
