/*
 * A dialog that edits either a ReferenceLineCollection or a ThresholdCollection. Two list boxes
 * sit at the same place and the public constructor used makes just one of them visible;
 * DataPointListBox then returns the visible one, and the add, remove, selection and refresh
 * handlers all work through it. The property grid edits whichever item is selected in that list.
 * The Close button carries DialogResult.Cancel, so it closes the dialog without a separate
 * handler.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.ReferenceLine;

namespace Obtanix.ToolKit.Tool.BarChart
{
	/// <summary>
	/// Custom form used to edit the elements in a ThresholdCollection
	/// </summary>
	public class ThresholdCollectionEditorForm : System.Windows.Forms.Form
	{
		/// <summary>Required designer variable.</summary>
		private System.ComponentModel.IContainer components;
		private Obtanix.ToolKit.Tool.BarChart.ThresholdListBox _thresholdListBox;
		private System.Windows.Forms.Label _listTitle;
		private System.Windows.Forms.PropertyGrid _thresholdProperties;
		private System.Windows.Forms.Button _addButton;
		private System.Windows.Forms.Button _removeButton;
		private Separator separator1;
		private System.Windows.Forms.Button _closeButton;
		private Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLineListBox _referenceLineListBox;
		/// <summary>
		/// Set only by the threshold constructor and passed to every threshold that Add creates.
		/// </summary>
		private Threshold.ThresholdDisplayType _thresholdDisplayType;

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._listTitle = new System.Windows.Forms.Label();
			this._thresholdListBox = new Obtanix.ToolKit.Tool.BarChart.ThresholdListBox();
			this._referenceLineListBox = new Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLineListBox();
			this._thresholdProperties = new System.Windows.Forms.PropertyGrid();
			this.separator1 = new Obtanix.ToolKit.Tool.Separator();
			this._addButton = new System.Windows.Forms.Button();
			this._removeButton = new System.Windows.Forms.Button();
			this._closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _listTitle
			// 
			this._listTitle.AutoSize = true;
			this._listTitle.Location = new System.Drawing.Point(12, 12);
			this._listTitle.Name = "_listTitle";
			this._listTitle.Size = new System.Drawing.Size(0, 13);
			this._listTitle.TabIndex = 1;
			// 
			// _thresholdListBox
			// 
			this._thresholdListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left));
			this._thresholdListBox.FormattingEnabled = true;
			this._thresholdListBox.Location = new System.Drawing.Point(12, 31);
			this._thresholdListBox.Name = "_thresholdListBox";
			this._thresholdListBox.SelectedItem = null;
			this._thresholdListBox.Size = new System.Drawing.Size(170, 212);
			this._thresholdListBox.TabIndex = 0;
			this._thresholdListBox.SelectedIndexChanged += new System.EventHandler(this.DataPointList_SelectedIndexChanged);
			// 
			// _referenceLineListBox
			// 
			this._referenceLineListBox.FormattingEnabled = true;
			this._referenceLineListBox.Location = new System.Drawing.Point(12, 31);
			this._referenceLineListBox.Name = "_referenceLineListBox";
			this._referenceLineListBox.SelectedItem = null;
			this._referenceLineListBox.Size = new System.Drawing.Size(170, 212);
			this._referenceLineListBox.TabIndex = 0;
			this._referenceLineListBox.SelectedIndexChanged += new System.EventHandler(this.DataPointList_SelectedIndexChanged);
			// 
			// _thresholdProperties
			// 
			this._thresholdProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._thresholdProperties.Location = new System.Drawing.Point(188, 31);
			this._thresholdProperties.Name = "_thresholdProperties";
			this._thresholdProperties.Size = new System.Drawing.Size(422, 250);
			this._thresholdProperties.TabIndex = 2;
			this._thresholdProperties.ToolbarVisible = false;
			this._thresholdProperties.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.ThresholdProperties_PropertyValueChanged);
			// 
			// separator1
			// 
			this.separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
			this.separator1.Location = new System.Drawing.Point(12, 287);
			this.separator1.Name = "separator1";
			this.separator1.Size = new System.Drawing.Size(598, 14);
			this.separator1.TabIndex = 5;
			this.separator1.TabStop = false;
			// 
			// _addButton
			// 
			this._addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._addButton.Location = new System.Drawing.Point(12, 257);
			this._addButton.Name = "_addButton";
			this._addButton.Size = new System.Drawing.Size(75, 23);
			this._addButton.TabIndex = 3;
			this._addButton.Text = "&Add";
			this._addButton.UseVisualStyleBackColor = true;
			this._addButton.Click += new System.EventHandler(this.AddButtonClicked);
			// 
			// _removeButton
			// 
			this._removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._removeButton.Enabled = false;
			this._removeButton.Location = new System.Drawing.Point(107, 257);
			this._removeButton.Name = "_removeButton";
			this._removeButton.Size = new System.Drawing.Size(75, 23);
			this._removeButton.TabIndex = 4;
			this._removeButton.Text = "&Remove";
			this._removeButton.UseVisualStyleBackColor = true;
			this._removeButton.Click += new System.EventHandler(this.RemoveButtonClicked);
			// 
			// _closeButton
			// 
			this._closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.Location = new System.Drawing.Point(534, 295);
			this._closeButton.Name = "_closeButton";
			this._closeButton.Size = new System.Drawing.Size(75, 23);
			this._closeButton.TabIndex = 6;
			this._closeButton.Text = "&Close";
			this._closeButton.UseVisualStyleBackColor = true;
			// 
			// ThresholdCollectionEditorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(622, 325);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this.separator1);
			this.Controls.Add(this._removeButton);
			this.Controls.Add(this._addButton);
			this.Controls.Add(this._thresholdProperties);
			this.Controls.Add(this._listTitle);
			this.Controls.Add(this._thresholdListBox);
			this.Controls.Add(this._referenceLineListBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ThresholdCollectionEditorForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		private ThresholdCollectionEditorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// These defaults suit reference lines; the threshold constructor replaces the title
			// only for the ThresholdLine display type.
			Icon = Obtanix.ToolKit.Properties.Resources.PropertiesIcon;			
			Text = "Reference Lines";
			_listTitle.Text = this.Text + " List";
		}

		/// <summary>
		/// Constructor for editing a reference line list
		/// </summary>
		/// <param name="data"></param>
		public ThresholdCollectionEditorForm(ReferenceLineCollection data) : this()
		{
			// Visibility decides which list every handler uses, so it must be set here together
			// with the data.
			_referenceLineListBox.Items = data;
			_referenceLineListBox.Visible = true;
			_thresholdListBox.Visible = false;

			
		}

		/// <summary>
		/// Set the owner.
		/// </summary>
		/// <param name="form"></param>
		/// <param name="owner"></param>
		static private void SetOwner(Form form, System.Windows.Window owner)
		{
			// Reading form.Handle makes the form create its native window before its window data
			// is changed with the WPF window's handle.
			WindowInteropHelper helper = new WindowInteropHelper(owner);
			SetWindowLong(new HandleRef(form, form.Handle), -8, helper.Handle.ToInt32());
		}

		/// <summary>
		/// Set new window.
		/// </summary>
		/// <param name="hWnd"></param>
		/// <param name="nIndex"></param>
		/// <param name="dwNewLong"></param>
		/// <returns></returns>
		[DllImport("user32.dll", EntryPoint="SetWindowLong")]
		static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

		/// <summary>
		/// Constructor for editing a collection of thresholds.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="thresholdDisplayType"></param>
		public ThresholdCollectionEditorForm(ThresholdCollection data, Threshold.ThresholdDisplayType thresholdDisplayType) : this()
		{
			_thresholdListBox.Items = data;
			_referenceLineListBox.Visible = false;
			_thresholdListBox.Visible = true;
			_thresholdDisplayType = thresholdDisplayType;
			// Other display types keep the "Reference Lines" title set by the private constructor.
			if (_thresholdDisplayType == Threshold.ThresholdDisplayType.ThresholdLine)
			{
				Text = "Thresholds";
				_listTitle.Text = this.Text + " List";
			}
		}

        /// <summary>
        /// Returns the threshold list when it is visible and otherwise the reference-line list.
        /// </summary>
        private ListBox DataPointListBox
        {
            get
            {
                if (_thresholdListBox.Visible)
                {
                    return _thresholdListBox;
                }
                return _referenceLineListBox;
            }
        }

        private void DataPointList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no selection only Remove is disabled; the grid keeps showing the last selected
            // object.
            if (DataPointListBox.SelectedItem == null)
            {
                _removeButton.Enabled = false;
                return;
            }

            _removeButton.Enabled = true;
            _thresholdProperties.SelectedObject = DataPointListBox.SelectedItem;
        }

		private void AddButtonClicked(object sender, EventArgs e )
		{
            if (_referenceLineListBox.Visible)
            {
                _referenceLineListBox.Items.Add(new ReferenceLine.ReferenceLine());
            }
            else
            {
                // New thresholds are numbered from the current count, e.g. with 2 items the new
                // one is "Data Point 3"; after removing one of 3 items, the next add gives "Data
                // Point 3" again.
                _thresholdListBox.Items.Add(new Threshold("Data Point " + (DataPointListBox.Items.Count + 1).ToString(), _thresholdDisplayType));
            }
		}

		private void RemoveButtonClicked(object sender, EventArgs e )
		{
			// Returns early with no selection; otherwise the selected item is cast to the item
			// type of whichever list is visible.
			if (DataPointListBox.SelectedItem == null) return;
            if (_referenceLineListBox.Visible)
            {
                _referenceLineListBox.Items.Remove((ReferenceLine.ReferenceLine)DataPointListBox.SelectedItem);
            }
            else
            {
                _thresholdListBox.Items.Remove((Threshold)DataPointListBox.SelectedItem);
            }
		}

		private void ThresholdProperties_Enter(object sender, EventArgs e)
		{
            DataPointListBox.Invalidate();
		}

		/// <summary>
		/// Redraws the visible list so an edited item's new values show in it at once.
		/// </summary>
		private void ThresholdProperties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
            DataPointListBox.Invalidate();
		}

		/// <summary>
		/// Sets the site of this component.
		/// </summary>
        public override System.ComponentModel.ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                // Passes the form's site to the property grid as well, so the grid can reach the
                // same services as the form.
                base.Site = value;
                _thresholdProperties.Site = Site;
            }
        }
    }
}
