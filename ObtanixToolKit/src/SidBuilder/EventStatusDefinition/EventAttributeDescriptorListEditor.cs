/*
 * A dialog for editing an ordered list of event attribute descriptors. The list box holds the
 * descriptors, the property grid edits the selected one, and the add, remove and move buttons
 * change which entries there are and their order. Each constant entry that is added, removed or
 * changed is reported to an IEventStatusDetail service found through the site given to the
 * constructor; if no such service is found, the report is skipped. The list box contents are
 * copied into CurrentList only when the form closes, so callers read it afterwards; until then it
 * is null.
 */
namespace Obtanix.ToolKit.SidBuilder.EventStatusDefinition {
   using System;
   using System.ComponentModel;
   using System.ComponentModel.Design;
   using System.Drawing;
   using System.Windows.Forms;
   using System.Collections.Generic;
   using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
   
   public class EventAttributeDescriptorListEditor : System.Windows.Forms.Form {
      /// <summary>
      /// Stays null until OnClosing fills it.
      /// </summary>
      private List <EventAttributeDescriptor> _currentList = null;
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.Button _sbClose;
      private global::Obtanix.ToolKit.Tool.Separator separator1;
      private System.Windows.Forms.Button _sbRemove;
      private System.Windows.Forms.Button _sbAdd;
      private System.Windows.Forms.PropertyGrid _objectProperty;
      private System.Windows.Forms.ListBox _lbObjectList;
      private System.Windows.Forms.Button _sbMoveUp;
      private System.Windows.Forms.Button _sbMoveDown;
      
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="eventDescriptorList">EventAttributeDescriptor instances to edit</param>
      /// <param name="site">Site.  Needs to provide "IEventStatusDetail" service </param>
      public EventAttributeDescriptorListEditor (List<EventAttributeDescriptor> eventDescriptorList, ISite site) : base() {
         // Must run first, because every control field is null until the designer code creates it.
         this.InitializeComponent ();
         this.Site = site;
         // The grid gets the same site as the form, so it can resolve services through it.
         _objectProperty.Site = site;
         
         // The list box holds references to the caller's descriptors, so edits in the grid change
         // those objects directly, while additions, removals and reordering show up only in
         // CurrentList.
         foreach (EventAttributeDescriptor descriptor in eventDescriptorList) {
            _lbObjectList.Items.Add (descriptor);
         }
         
         EnableButtons ();
      }

      /// <summary>
      /// This is set when the form closes
      /// </summary>
      /// <value>List of objects</value>
      /// <remarks>
      /// The object passed to the editor is updated when the form closes 
      /// according to the user interaaction.  This update is via the
      /// EditValue metho i the owners editor. 
      /// </remarks>
      public List <EventAttributeDescriptor> CurrentList {
         get { return _currentList; }
      }
      
      protected override void OnClosing(CancelEventArgs e) {
         // Rebuilt on every close, whether by the Close button, Escape or the window frame, in
         // list box order.
         _currentList = new List<EventAttributeDescriptor> ();
         foreach (EventAttributeDescriptor attribute in _lbObjectList.Items) {
            _currentList.Add (attribute);
         }
         base.OnClosing (e);
      }

      private void _sbAdd_Click(object sender, EventArgs e) {
         // New entries are always constant descriptors named "New Entry" and are appended at the
         // end. Selecting the entry raises SelectedIndexChanged, which loads it into the grid
         // before the service is notified.
         int index = _lbObjectList.Items.Add (new EventConstantAttributeDescriptor ("New Entry"));
         _lbObjectList.SetSelected (index, true);
         AddChangeConstantEntry ((EventConstantAttributeDescriptor)_lbObjectList.SelectedItem);
      }

      private void _sbRemove_Click(object sender, EventArgs e) {
         EventConstantAttributeDescriptor obj = (EventConstantAttributeDescriptor)_lbObjectList.SelectedItem;
         // The service is told before the entry leaves the list, and the descriptor is disposed
         // only after the grid no longer shows it.
         RemoveConstantEntry (obj);
         _lbObjectList.Items.Remove (_lbObjectList.SelectedItem);
         _lbObjectList.SelectedItem = null;
         _objectProperty.SelectedObject = null;
         obj.Dispose ();
         EnableButtons ();
      }

      private void _sbClose_Click(object sender, EventArgs e) {
         Close ();
      }

      private void _lbObjectList_SelectedIndexChanged(object sender, EventArgs e) {
         if (_lbObjectList.SelectedItem != null) {
            _objectProperty.SelectedObject = _lbObjectList.SelectedItem;
         }
         EnableButtons ();
         _objectProperty.SelectedObject = _lbObjectList.SelectedItem;
      }

      private void _objectProperty_PropertyValueChanged(object s, 
                                                         PropertyValueChangedEventArgs e)
      {

         //=== track the constant
         EventConstantAttributeDescriptor constantEntry = _lbObjectList.SelectedItem as EventConstantAttributeDescriptor;
         int selectedIndex = _lbObjectList.SelectedIndex;
         //=== Update the form based on the descriptor type
         //    Do via copyTo and re-add .. make sure we get the name in the list
         object [] items = new object [_lbObjectList.Items.Count];
         _lbObjectList.Items.CopyTo (items, 0);
         _lbObjectList.Items.Clear ();
         foreach (EventAttributeDescriptor item in items) {
            _lbObjectList.Items.Add (item);
         }
         _lbObjectList.SelectedIndex = selectedIndex;
         // Only constant entries are reported; the service is skipped for other descriptor kinds.
         if (constantEntry != null) {
            ChangeConstantEntryType (constantEntry);
         }        
         EnableButtons();


      }
      private void ChangeConstantEntryType (EventConstantAttributeDescriptor attributeDescriptor) {
         // GetService resolves through the Site set in the constructor; a null result means no
         // notification is sent.
         IEventStatusDetail service = (IEventStatusDetail)GetService (typeof (IEventStatusDetail));
         if (service != null) {
            service.ChangeConstantEntryType (attributeDescriptor);
         }
      }
      
      private void AddChangeConstantEntry (EventConstantAttributeDescriptor attributeDescriptor) {
         IEventStatusDetail service = (IEventStatusDetail)GetService (typeof (IEventStatusDetail));
         if (service != null) {
            service.AddChangeConstantEntry (attributeDescriptor);
         }
      }
      
      private void RemoveConstantEntry (EventConstantAttributeDescriptor attributeDescriptor) {
         IEventStatusDetail service = (IEventStatusDetail)GetService (typeof (IEventStatusDetail));
         if (service != null) {
            service.RemoveConstantEntry (attributeDescriptor);
         }
      }
      
     private void _sbMoveUp_Click(object sender, EventArgs e) {
         EventConstantAttributeDescriptor obj = (EventConstantAttributeDescriptor)_lbObjectList.SelectedItem;
         int index = _lbObjectList.SelectedIndex;
         // With [A,B,C,D,E] and D selected at 3, inserting at 2 gives [A,B,D,C,D,E], and removing
         // at 4 drops the old D, leaving [A,B,D,C,E] with D selected.
         _lbObjectList.Items.Insert (index - 1, obj);
         _lbObjectList.SetSelected (index - 1, true);
         _lbObjectList.Items.RemoveAt (index + 1);
      }

      private void _sbMoveDown_Click(object sender, EventArgs e) {
         EventConstantAttributeDescriptor obj = (EventConstantAttributeDescriptor)_lbObjectList.SelectedItem;
         int index = _lbObjectList.SelectedIndex;
         // The insert goes after the next item, ahead of removing the original. With [A,B,C,D] and
         // B at 1, inserting at 3 gives [A,B,C,B,D], and removing at 1 gives [A,C,B,D] with B
         // selected at 2.
         _lbObjectList.Items.Insert (index + 2, obj);
         _lbObjectList.SetSelected (index + 2, true);
         _lbObjectList.Items.RemoveAt (index);
         
      }
      /// <summary>
      /// Variable descriptors can never be removed or moved. For a constant entry, the first row
      /// disables up, the last row disables down, and a single entry disables both. Middle rows
      /// keep both enabled.
      /// </summary>
      private void EnableButtons () {
         if (_lbObjectList.SelectedItem != null) {
            _sbRemove.Enabled = !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor);
            _sbMoveUp.Enabled = !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor);
            _sbMoveDown.Enabled = !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor);
         } else {
            _sbRemove.Enabled = false;
            _sbMoveUp.Enabled = false;
            _sbMoveDown.Enabled = false;
         }
         if (_lbObjectList.SelectedItem != null && !(_lbObjectList.SelectedItem is EventVariableAttributeDescriptor)) {
            if (_lbObjectList.SelectedIndex == 0) {
               _sbMoveUp.Enabled = false;
               _sbMoveDown.Enabled = _lbObjectList.Items.Count > 1;
            } else if (_lbObjectList.SelectedIndex == _lbObjectList.Items.Count - 1) {
               _sbMoveUp.Enabled = true;
               _sbMoveDown.Enabled = false;
            }
         }
      }

      #region Windows Form Designer generated code

      protected override void Dispose( bool disposing ) {
         // Only the components container is released here, and only when disposing is true.
         if( disposing ) {
            if(components != null) {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      /// <summary>
      /// The Close button is also the form's CancelButton with DialogResult Cancel, so Escape
      /// closes the dialog the same way.
      /// </summary>
      private void InitializeComponent() {
         this._sbClose = new System.Windows.Forms.Button();
         this.separator1 = new global::Obtanix.ToolKit.Tool.Separator();
         this._sbRemove = new System.Windows.Forms.Button();
         this._sbAdd = new System.Windows.Forms.Button();
         this._objectProperty = new System.Windows.Forms.PropertyGrid();
         this._lbObjectList = new System.Windows.Forms.ListBox();
         this._sbMoveUp = new System.Windows.Forms.Button();
         this._sbMoveDown = new System.Windows.Forms.Button();
         this.SuspendLayout();
         // 
         // _sbClose
         // 
         this._sbClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this._sbClose.Location = new System.Drawing.Point(445, 378);
         this._sbClose.Name = "_sbClose";
         this._sbClose.Size = new System.Drawing.Size(75, 23);
         this._sbClose.TabIndex = 17;
         this._sbClose.Text = "Close";
         this._sbClose.UseVisualStyleBackColor = true;
         this._sbClose.Click += new System.EventHandler(this._sbClose_Click);
         // 
         // separator1
         // 
         this.separator1.LineColor = System.Drawing.SystemColors.ControlDark;
         this.separator1.Location = new System.Drawing.Point(12, 358);
         this.separator1.Name = "separator1";
         this.separator1.Size = new System.Drawing.Size(508, 14);
         this.separator1.TabIndex = 16;
         this.separator1.TabStop = false;
         // 
         // _sbRemove
         // 
         this._sbRemove.Location = new System.Drawing.Point(108, 328);
         this._sbRemove.Name = "_sbRemove";
         this._sbRemove.Size = new System.Drawing.Size(75, 23);
         this._sbRemove.TabIndex = 15;
         this._sbRemove.Text = "Remove";
         this._sbRemove.UseVisualStyleBackColor = true;
         this._sbRemove.Click += new System.EventHandler(this._sbRemove_Click);
         // 
         // _sbAdd
         // 
         this._sbAdd.Location = new System.Drawing.Point(27, 328);
         this._sbAdd.Name = "_sbAdd";
         this._sbAdd.Size = new System.Drawing.Size(75, 23);
         this._sbAdd.TabIndex = 14;
         this._sbAdd.Text = "Add";
         this._sbAdd.UseVisualStyleBackColor = true;
         this._sbAdd.Click += new System.EventHandler(this._sbAdd_Click);
         // 
         // _objectProperty
         // 
         this._objectProperty.Location = new System.Drawing.Point(285, 11);
         this._objectProperty.Name = "_objectProperty";
         this._objectProperty.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
         this._objectProperty.Size = new System.Drawing.Size(236, 340);
         this._objectProperty.TabIndex = 13;
         this._objectProperty.ToolbarVisible = false;
         this._objectProperty.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this._objectProperty_PropertyValueChanged);
         // 
         // _lbObjectList
         // 
         this._lbObjectList.FormattingEnabled = true;
         this._lbObjectList.Location = new System.Drawing.Point(12, 12);
         this._lbObjectList.Name = "_lbObjectList";
         this._lbObjectList.Size = new System.Drawing.Size(186, 303);
         this._lbObjectList.TabIndex = 12;
         this._lbObjectList.SelectedIndexChanged += new System.EventHandler(this._lbObjectList_SelectedIndexChanged);
         // 
         // _sbMoveUp
         // 
         this._sbMoveUp.Image = global::Obtanix.ToolKit.Properties.Resources.ArrowUp;
         this._sbMoveUp.Location = new System.Drawing.Point(204, 52);
         this._sbMoveUp.Name = "_sbMoveUp";
         this._sbMoveUp.Size = new System.Drawing.Size(75, 45);
         this._sbMoveUp.TabIndex = 18;
         this._sbMoveUp.UseVisualStyleBackColor = true;
         this._sbMoveUp.Click += new System.EventHandler(this._sbMoveUp_Click);
         // 
         // _sbMoveDown
         // 
         this._sbMoveDown.Image = global::Obtanix.ToolKit.Properties.Resources.ArrowDown;
         this._sbMoveDown.Location = new System.Drawing.Point(204, 211);
         this._sbMoveDown.Name = "_sbMoveDown";
         this._sbMoveDown.Size = new System.Drawing.Size(75, 45);
         this._sbMoveDown.TabIndex = 19;
         this._sbMoveDown.UseVisualStyleBackColor = true;
         this._sbMoveDown.Click += new System.EventHandler(this._sbMoveDown_Click);
         // 
         // EventAttributeDescriptorListEditor
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this._sbClose;
         this.ClientSize = new System.Drawing.Size(532, 411);
         this.Controls.Add(this._sbMoveDown);
         this.Controls.Add(this._sbMoveUp);
         this.Controls.Add(this._sbClose);
         this.Controls.Add(this.separator1);
         this.Controls.Add(this._sbRemove);
         this.Controls.Add(this._sbAdd);
         this.Controls.Add(this._objectProperty);
         this.Controls.Add(this._lbObjectList);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "EventAttributeDescriptorListEditor";
         this.ShowIcon = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Event Attribute Descriptor List Editor";
         this.ResumeLayout(false);

      }
      #endregion
   }
}
