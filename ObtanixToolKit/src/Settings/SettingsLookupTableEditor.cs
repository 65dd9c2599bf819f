/*
 * A window that hosts one table editor control and sizes itself to fit it. The control is a 2D or
 * 3D lookup table, chosen by index count, or a 1D array, and the window is clamped to the screen
 * working area. Parameter-document availability, read-only state and difference highlighting are
 * forwarded to that control. As a service provider it answers only IWriteConstraintChangeService
 * with itself, and its WriteConstraintChanged shows the given text in the status strip. Dispose
 * tells the control that parameters are unavailable before releasing components, and Register and
 * Unregister do nothing.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;


namespace Obtanix.ToolKit.Settings
{
   public class SettingsLookupTableEditor : Form, IServiceProvider, IWriteConstraintChangeService, IParameterDocumentUser, IParameterDocumentUserRegistryUser
   {
      private System.ComponentModel.Container _components;
      private System.Windows.Forms.StatusStrip _statusStrip;
      private System.Windows.Forms.ToolStripStatusLabel _constraintToolStripStatusLabel;
      private Control _table;
      private LookupTablePanel _tablePanel;
      /// <summary>
      /// Horizontal padding added to the table width. The vertical padding is the status strip
      /// height plus a margin that depends on the table type.
      /// </summary>
      private const int _widthBuffer = 30;
      private int _heightBuffer;

      public SettingsLookupTableEditor( LookupTableDescriptor lookupTableDescriptor, NumberFormat numberFormat)
      {
         InitializeComponent();
         Icon = Properties.Resources.ToolkitDocIcon;
         // A single index gives a 2D table; any other count gives a 3D table.
         if ( lookupTableDescriptor.IndexCount == 1 )
         {
            _table = new LookupTable2D( lookupTableDescriptor);
            _heightBuffer = 50 + _statusStrip.Height;
         }
         else
         {
            _table = new LookupTable3D( lookupTableDescriptor);
            _heightBuffer = 40 + _statusStrip.Height;
         }
         Text = "Edit " + lookupTableDescriptor.OutputArrayDescriptor.Name;
         // Example: a 2D table 400 high with a 22-pixel status strip gives a buffer of 72 and a
         // form height of 472, unless the working area is shorter.
         Height = Math.Min( _table.Height + _heightBuffer, SystemInformation.WorkingArea.Height );
         Width = Math.Min( _table.Width + _widthBuffer, SystemInformation.WorkingArea.Width );
         _table.Location = new System.Drawing.Point ( 10, 10 );
         _table.Anchor = AnchorStyles.Top | AnchorStyles.Left;
         _table.Enabled = true;
         ((ILookupTableControl) _table).NumberFormat = numberFormat;
         // The minimum and maximum heights are the same value, so the form can only be resized
         // horizontally. Its width ranges from the table's minimum width to its full width, each
         // plus the 30-pixel buffer.
         MinimumSize = new System.Drawing.Size( ((ILookupTableControl)_table).GetMinimumTableWidth() + _widthBuffer, Math.Min( _table.Height + _heightBuffer, SystemInformation.WorkingArea.Height ));
         MaximumSize = new System.Drawing.Size( _table.Width + _widthBuffer, Math.Min( _table.Height + _heightBuffer, SystemInformation.WorkingArea.Height ));
         _tablePanel.Controls.Add( _table);
      }

      /// <summary>
      /// Same layout as the lookup-table constructor, but for a 1D array control with a 60-pixel
      /// vertical margin.
      /// </summary>
      public SettingsLookupTableEditor(ParameterDescriptor arrayParamDescriptor,NumberFormat numberFormat)
      {
         InitializeComponent();
         Icon = Properties.Resources.ToolkitDocIcon;
         _table = new Array1D(arrayParamDescriptor);
         _heightBuffer = 60 + _statusStrip.Height;

         Text = "Edit " + arrayParamDescriptor.Name;
         Height = Math.Min(_table.Height + _heightBuffer, SystemInformation.WorkingArea.Height);
         Width = Math.Min(_table.Width + _widthBuffer, SystemInformation.WorkingArea.Width);
         _table.Location = new System.Drawing.Point(10, 10);
         _table.Anchor = AnchorStyles.Top | AnchorStyles.Left;
         _table.Enabled = true;
         ((ILookupTableControl)_table).NumberFormat = numberFormat;
         MinimumSize = new System.Drawing.Size(((ILookupTableControl)_table).GetMinimumTableWidth() + _widthBuffer, Math.Min(_table.Height + _heightBuffer, SystemInformation.WorkingArea.Height));
         MaximumSize = new System.Drawing.Size(_table.Width + _widthBuffer, Math.Min(_table.Height + _heightBuffer, SystemInformation.WorkingArea.Height));
         _tablePanel.Controls.Add(_table);
      }




      protected override void Dispose( bool disposing )
      {
         // The IsDisposed check keeps a repeated Dispose from notifying the table again.
         if (IsDisposed == false)
         {
            if ( disposing )
            {
               // The null polling group detaches the table from parameter data before the
               // components are released.
               ParametersUnavailable( NullParameterPollingGroup.Singleton);
               if( _components != null )
               {
                  _components.Dispose();
               }
            }
         }

         base.Dispose( disposing );
      }

      private void InitializeComponent()
      {
         this._statusStrip = new System.Windows.Forms.StatusStrip();
         this._constraintToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
         this._tablePanel = new Obtanix.ToolKit.Settings.LookupTablePanel();
         this._statusStrip.SuspendLayout();
         this.SuspendLayout();
         // 
         // _statusStrip
         // 
         this._statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._constraintToolStripStatusLabel});
         this._statusStrip.Location = new System.Drawing.Point(0, 251);
         this._statusStrip.Name = "_statusStrip";
         this._statusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
         this._statusStrip.Size = new System.Drawing.Size(292, 22);
         this._statusStrip.TabIndex = 0;
         // 
         // _constraintToolStripStatusLabel
         // 
         this._constraintToolStripStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
                     | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                     | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
         this._constraintToolStripStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
         this._constraintToolStripStatusLabel.Name = "_constraintToolStripStatusLabel";
         this._constraintToolStripStatusLabel.Size = new System.Drawing.Size(277, 17);
         this._constraintToolStripStatusLabel.Spring = true;
         this._constraintToolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // _tablePanel
         // 
         this._tablePanel.AutoScroll = true;
         this._tablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
         this._tablePanel.Location = new System.Drawing.Point(0, 0);
         this._tablePanel.Name = "_tablePanel";
         this._tablePanel.Size = new System.Drawing.Size(292, 251);
         this._tablePanel.TabIndex = 1;
         // 
         // SettingsLookupTableEditor
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.AutoScroll = true;
         this.ClientSize = new System.Drawing.Size(292, 273);
         this.Controls.Add(this._tablePanel);
         this.Controls.Add(this._statusStrip);
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "SettingsLookupTableEditor";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Edit Lookup Table";
         this._statusStrip.ResumeLayout(false);
         this._statusStrip.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      public bool ReadOnly
      {
         set
         {
            ((ILookupTableControl)_table).ReadOnly = value;
         }
      }

      /// <summary>
      /// Only the 2D or 3D table acts on this; an Array1D ignores it.
      /// </summary>
      public void HighlightDifferences( LookupTableParameter otherTableParam)
      {
         if ( _table is LookupTable2D )
            ((LookupTable2D)_table).HighlightDifferences( otherTableParam);
         if ( _table is LookupTable3D )
            ((LookupTable3D)_table).HighlightDifferences( otherTableParam);
      }

      /// <summary>
      /// Only an Array1D control acts on this overload.
      /// </summary>
      public void HighlightDifferences( IArrayParameter otherParam)
      {
         if ( _table is Tool.Array1D )
            ((Tool.Array1D)_table).HighlightDifferences( otherParam);
      }

      /// <summary>
      /// Every other service type yields null.
      /// </summary>
      public Object GetService( Type serviceType)
      {
         if ( serviceType == typeof( IWriteConstraintChangeService))
            return this;
         return null;
      }

      public void WriteConstraintChanged( String displayableWriteConstraint)
      {
         _constraintToolStripStatusLabel.Text = displayableWriteConstraint;
      }

      public void ParametersUnavailable( IParameterPollingGroup pollingGroup)
      {
         ((IParameterDocumentUser) _table).ParametersUnavailable( pollingGroup);
      }

      /// <summary>
      /// Security-level changes are not passed to the table.
      /// </summary>
      public void SecurityLevelChanged( IParameterPollingGroup pollingGroup)
      {

      }

      public void ParametersAvailable( IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
      {
         ((IParameterDocumentUser) _table).ParametersAvailable( paramDocument, pollingGroup);
      }


      /// <summary>
      /// Registration is a no-op; parameter notifications reach the table only through the
      /// forwarding methods above.
      /// </summary>
      public void Register( ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
      {
      }

      public void Unregister( ParameterDocumentUserRegistry registrationService)
      {
      }
   }
}
