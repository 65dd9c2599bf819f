/*
 * A dialog for building a multi-parameter array. Leaf parameter descriptors are dragged from a
 * dotted-name tree into an ordered list, where items can be reordered, deleted with the Delete key
 * and edited in a property grid. The form works on _descriptors, a copy of the caller's element
 * list kept in step with the list box. Only on OK, after the name passes a duplicate check, are
 * the contents of the caller's list replaced. ArrayDescriptor wraps the working list and the name
 * into a read-write array descriptor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Editors
{
	internal class ArrayCreationForm : Form
	{
		/// <summary>
		/// The caller's list; it is cleared and refilled on OK, so the caller sees the result
		/// through its own reference, and Cancel leaves it unchanged.
		/// </summary>
		private List<MultiParamArrayElementDescriptor> _originalDescriptors;
		/// <summary>
		/// The working list, kept in the same order as the list box items; every add, move and
		/// delete changes both.
		/// </summary>
		private List<MultiParamArrayElementDescriptor> _descriptors = new List<MultiParamArrayElementDescriptor>();
		private SidSpecDocument _sidSpecDocument;
		private  Obtanix.ToolKit.DelimitedNameTreeView _delimitedNameTreeView;
		private Label label1;
		private Label label3;
		private ListBox _arrayParamsListBox;
		private Button _moveUpButton;
		private Button _moveDownButton;
		private Button _okButton;
		private Button _cancelButton;
		private Label label4;
		private TextBox _arrayNameTextBox;
		private ImageList _imageList1;
		private ImageList _treeViewImageList;
		private System.ComponentModel.IContainer components;
		private Label label2;
		private PropertyGrid _itemPropertyGrid;

		public ArrayCreationForm(string arrayName, List<MultiParamArrayElementDescriptor> descriptors, ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		    _originalDescriptors = descriptors;

			// Elements are copied too, so a group id edited in the grid is kept only on OK.
			_descriptors.AddRange(descriptors.ConvertAll(d => new MultiParamArrayElementDescriptor(d.Name, d.CommunicationProperties, d.NonVolatileGroupId, d.DataType)));

			_sidSpecDocument = sidSpecDocument;

			// A given name is fixed by disabling the text box, so only a new array gets a
			// user-typed name.
			if (arrayName != null)
			{
				_arrayNameTextBox.Text = arrayName;
				_arrayNameTextBox.Enabled = false;
			}

			// Add availabe parameters to the available array params
			foreach(IParameterDescriptor pDescriptor in sidDocument.ParameterDescriptors.Values)
			{
				_delimitedNameTreeView.AddNode(pDescriptor);
			}
			
			// Add array params to the selected array params list box
			foreach(MultiParamArrayElementDescriptor pDescriptor in _descriptors)
			{
				_arrayParamsListBox.Items.Add(pDescriptor);
			}

			// Runs after the list is filled, so an existing array with a name and at least two
			// elements can be confirmed at once.
			SetOkButtonEnabled();
		}

		protected override void Dispose( bool disposing )
		{
			if(!IsDisposed)
			{
				if( disposing )
				{
					if (components != null) 
					{
						components.Dispose();
					}
				}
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArrayCreationForm));
			this._treeViewImageList = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this._arrayParamsListBox = new System.Windows.Forms.ListBox();
			this._moveUpButton = new System.Windows.Forms.Button();
			this._imageList1 = new System.Windows.Forms.ImageList(this.components);
			this._moveDownButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this._arrayNameTextBox = new System.Windows.Forms.TextBox();
			this._itemPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this._delimitedNameTreeView = new Obtanix.ToolKit.DelimitedNameTreeView();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _treeViewImageList
			// 
			this._treeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_treeViewImageList.ImageStream")));
			this._treeViewImageList.TransparentColor = System.Drawing.Color.Magenta;
			this._treeViewImageList.Images.SetKeyName(0, "");
			this._treeViewImageList.Images.SetKeyName(1, "");
			this._treeViewImageList.Images.SetKeyName(2, "");
			this._treeViewImageList.Images.SetKeyName(3, "");
			this._treeViewImageList.Images.SetKeyName(4, "");
			this._treeViewImageList.Images.SetKeyName(5, "");
			this._treeViewImageList.Images.SetKeyName(6, "");
			this._treeViewImageList.Images.SetKeyName(7, "");
			this._treeViewImageList.Images.SetKeyName(8, "");
			this._treeViewImageList.Images.SetKeyName(9, "");
			this._treeViewImageList.Images.SetKeyName(10, "");
			this._treeViewImageList.Images.SetKeyName(11, "");
			this._treeViewImageList.Images.SetKeyName(12, "");
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 36);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(259, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Drag and drop items into the array list box.";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(221, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 16);
			this.label3.TabIndex = 6;
			this.label3.Text = "Array Items:";
			// 
			// _arrayParamsListBox
			// 
			this._arrayParamsListBox.AllowDrop = true;
			this._arrayParamsListBox.Location = new System.Drawing.Point(220, 98);
			this._arrayParamsListBox.Name = "_arrayParamsListBox";
			this._arrayParamsListBox.Size = new System.Drawing.Size(220, 264);
			this._arrayParamsListBox.TabIndex = 7;
			this._arrayParamsListBox.SelectedIndexChanged += new System.EventHandler(this._arrayParamsListBox_SelectedIndexChanged);
			this._arrayParamsListBox.DragDrop += new System.Windows.Forms.DragEventHandler(this._arrayParamsListBox_DragDrop);
			this._arrayParamsListBox.DragEnter += new System.Windows.Forms.DragEventHandler(this._arrayParamsListBox_DragEnter);
			this._arrayParamsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._arrayParamsListBox_KeyDown);
			// 
			// _moveUpButton
			// 
			this._moveUpButton.Enabled = false;
			this._moveUpButton.ImageIndex = 1;
			this._moveUpButton.ImageList = this._imageList1;
			this._moveUpButton.Location = new System.Drawing.Point(446, 106);
			this._moveUpButton.Name = "_moveUpButton";
			this._moveUpButton.Size = new System.Drawing.Size(23, 23);
			this._moveUpButton.TabIndex = 8;
			this._moveUpButton.Click += new System.EventHandler(this._moveUpButton_Click);
			// 
			// _imageList1
			// 
			this._imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this._imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this._imageList1.Images.SetKeyName(0, "");
			this._imageList1.Images.SetKeyName(1, "");
			// 
			// _moveDownButton
			// 
			this._moveDownButton.Enabled = false;
			this._moveDownButton.ImageIndex = 0;
			this._moveDownButton.ImageList = this._imageList1;
			this._moveDownButton.Location = new System.Drawing.Point(446, 138);
			this._moveDownButton.Name = "_moveDownButton";
			this._moveDownButton.Size = new System.Drawing.Size(23, 23);
			this._moveDownButton.TabIndex = 9;
			this._moveDownButton.Click += new System.EventHandler(this._moveDownButton_Click);
			// 
			// _okButton
			// 
			this._okButton.Location = new System.Drawing.Point(476, 388);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(75, 23);
			this._okButton.TabIndex = 10;
			this._okButton.Text = "&OK";
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(564, 388);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(75, 23);
			this._cancelButton.TabIndex = 11;
			this._cancelButton.Text = "&Cancel";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 12);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 16);
			this.label4.TabIndex = 12;
			this.label4.Text = "Array Name:";
			// 
			// _arrayNameTextBox
			// 
			this._arrayNameTextBox.Location = new System.Drawing.Point(88, 10);
			this._arrayNameTextBox.Name = "_arrayNameTextBox";
			this._arrayNameTextBox.Size = new System.Drawing.Size(440, 20);
			this._arrayNameTextBox.TabIndex = 13;
			this._arrayNameTextBox.TextChanged += new System.EventHandler(this._arrayNameTextBox_TextChanged);
			// 
			// _itemPropertyGrid
			// 
			this._itemPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this._itemPropertyGrid.Location = new System.Drawing.Point(484, 76);
			this._itemPropertyGrid.Name = "_itemPropertyGrid";
			this._itemPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this._itemPropertyGrid.Size = new System.Drawing.Size(175, 292);
			this._itemPropertyGrid.TabIndex = 29;
			// 
			// _delimitedNameTreeView
			// 
			this._delimitedNameTreeView.HideSelection = false;
			this._delimitedNameTreeView.Location = new System.Drawing.Point(11, 98);
			this._delimitedNameTreeView.Name = "_delimitedNameTreeView";
			this._delimitedNameTreeView.PathSeparator = ".";
			this._delimitedNameTreeView.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("_delimitedNameTreeView.SelectedNodes")));
			this._delimitedNameTreeView.Size = new System.Drawing.Size(189, 264);
			this._delimitedNameTreeView.Sorted = true;
			this._delimitedNameTreeView.TabIndex = 3;
			this._delimitedNameTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._delimitedNameTreeView_MouseDown);
			this._delimitedNameTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this._delimitedNameTreeView_ItemDrag);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 76);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 30;
			this.label2.Text = "Items:";
			// 
			// ArrayCreationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(670, 427);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._delimitedNameTreeView);
			this.Controls.Add(this._itemPropertyGrid);
			this.Controls.Add(this._arrayNameTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._moveDownButton);
			this.Controls.Add(this._moveUpButton);
			this.Controls.Add(this._arrayParamsListBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArrayCreationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create Array";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public SpecItemDescriptor ArrayDescriptor
		{
			get 
			{
				// Built anew on each get from the current working list and text box, so reading it
				// after OK reflects the accepted contents.
				MultiParameterArrayDescriptor descriptor = new MultiParameterArrayDescriptor(_descriptors);

				SpecItemDescriptor arrayDescriptor = new MultiParamArrayParameterDescriptor(_arrayNameTextBox.Text, 
					AccessType.ReadWrite,
					descriptor,
					0,
					0,
					null,
					null,
					null,
					null,
					null,
					0,
					new ExpressionDescriptor());

				return arrayDescriptor;
			}
		}

		private void _arrayParamsListBox_DragEnter(object sender, DragEventArgs e)
		{
			// This should always be a copy
			e.Effect = DragDropEffects.Copy;
		}

		private void _arrayParamsListBox_DragDrop(object sender, DragEventArgs e)
		{
			ArrayList descriptors = e.Data.GetData(typeof(ArrayList)) as ArrayList;
			// A drop that carries anything other than an ArrayList is ignored.
			if (descriptors == null) return;

			// Each dropped descriptor becomes a new element that copies its name, communication
			// properties, group id and data type; there is no duplicate check, so the same
			// parameter can be added twice.
			foreach(ParameterDescriptor parameterDescriptor in descriptors)
			{   
				MultiParamArrayElementDescriptor pDescriptor = new MultiParamArrayElementDescriptor(parameterDescriptor.Name, 
					parameterDescriptor.CommunicationProperties,
					parameterDescriptor.NonVolatileGroupId,
					parameterDescriptor.DataTypeDescriptor);

				_arrayParamsListBox.Items.Add(pDescriptor);
				_descriptors.Add(pDescriptor);
			}

			SetOkButtonEnabled();
		}

		private void _arrayNameTextBox_TextChanged(object sender, EventArgs e)
		{
			SetOkButtonEnabled();
		}

		/// <summary>
		/// Determines if OK button should be enabled
		/// </summary>
		private void SetOkButtonEnabled()
		{
			// Needs a non-empty name and at least two elements; for example, a single dropped
			// parameter leaves OK disabled.
			_okButton.Enabled = _arrayNameTextBox.Text.Length > 0 && _arrayParamsListBox.Items.Count > 1;
		}

		/// <summary>
		/// Takes all the descriptors of the selected parameter root and add all its leafs
		/// </summary>
		/// <param name="descriptors"></param>
		/// <param name="node"></param>
		private void AddLeafDescriptors(ArrayList descriptors, TreeNode node)
		{
			// Depth-first in child order: dragging a branch with children a and b, where b has
			// children b1 and b2, yields the tags of a, b1 and b2.
			if(node.Nodes.Count > 0)
			{
				for(int i = 0;i < node.Nodes.Count; i++)
				{
					AddLeafDescriptors(descriptors, node.Nodes[i]);
				}
			}
			else
			{
				descriptors.Add(node.Tag);
			}
		}

		private void _delimitedNameTreeView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			ArrayList _dragArray = new ArrayList();

			// Uses SelectedNode, which the MouseDown handler sets to the node under the cursor, so
			// the drag carries the pressed node rather than an earlier selection.
			AddLeafDescriptors(_dragArray, _delimitedNameTreeView.SelectedNode);

			_delimitedNameTreeView.DoDragDrop(_dragArray, DragDropEffects.Copy | DragDropEffects.Move);
		}

		private void _delimitedNameTreeView_MouseDown(object sender, MouseEventArgs e)
		{
			_delimitedNameTreeView.Focus();
			TreeNode node = _delimitedNameTreeView.GetNodeAt(e.X, e.Y);
			if (node == null) return;
			_delimitedNameTreeView.SelectedNode = node;
		}

		private void _arrayParamsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// With three items, index 0 enables only Down, index 2 only Up, and index 1 both; no
			// selection (-1) disables both.
			_moveUpButton.Enabled = _arrayParamsListBox.SelectedIndex > 0;

			_moveDownButton.Enabled = _arrayParamsListBox.SelectedIndex >= 0 
				&& _arrayParamsListBox.SelectedIndex < _arrayParamsListBox.Items.Count - 1;

			_itemPropertyGrid.SelectedObject = _arrayParamsListBox.SelectedItem;
		}

		private void _moveUpButton_Click(object sender, EventArgs e)
		{
			MoveSelectedArray(-1);
		}

		private void _moveDownButton_Click(object sender, EventArgs e)
		{
			MoveSelectedArray(1);
		}

		/// <summary>
		/// Removes the element and reinserts it at SelectedIndex + offset in both lists; for
		/// example, moving index 2 up inserts it at 1 and reselects 1, which refreshes the buttons
		/// and grid. The buttons' enabled states keep the target index in range.
		/// </summary>
		private void MoveSelectedArray(int offset)
		{
			MultiParamArrayElementDescriptor element = (MultiParamArrayElementDescriptor)_arrayParamsListBox.SelectedItem;
			int index = _arrayParamsListBox.SelectedIndex + offset;
			_descriptors.Remove(element);
			_arrayParamsListBox.Items.Remove(element);
			_arrayParamsListBox.Items.Insert(index, element);
			_descriptors.Insert(index, element);
			_arrayParamsListBox.SelectedIndex = index;
		}

		private void _arrayParamsListBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				// Removes from the working list first, while SelectedItem still refers to the
				// element being deleted.
				_descriptors.Remove((MultiParamArrayElementDescriptor) _arrayParamsListBox.SelectedItem);
				_arrayParamsListBox.Items.Remove(_arrayParamsListBox.SelectedItem);
				SetOkButtonEnabled();
			}
		}

		private void _okButton_Click(object sender, EventArgs e)
		{
            // On a match with an existing array name the dialog stays open and the caller's list
            // is untouched.
            if (_sidSpecDocument.ArrayDescriptors.Contains(
                new ParameterName(_arrayNameTextBox.Text)))
			{
				MessageBox.Show(this, "Array name already exists.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				_originalDescriptors.Clear();
				_originalDescriptors.AddRange(_descriptors);
				// Closing is done here rather than through the button's DialogResult property, so
				// that a failed name check can keep the form open.
				DialogResult = DialogResult.OK;
			    Close();
			}
		}
	}
}
