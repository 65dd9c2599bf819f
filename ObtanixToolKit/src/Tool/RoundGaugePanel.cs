/*
 * Lays out the gauge panel with a caption label at the top, a round gauge in the middle, and a
 * value label with a status icon beneath it. On disposal it tears down the panel's parameter
 * binding. The constructor must run InitializeComponent before SetupContextMenu, because the menu
 * is attached to the labels and gauge that InitializeComponent creates.
 */
namespace Obtanix.ToolKit.Tool
{
  using System;
  using Obtanix.DataAccess;
  using System.Drawing;
  using System.Drawing.Design;
  using System.Windows.Forms;
  using System.Drawing.Drawing2D;
  using ColorRepresentations = Obtanix.ToolKit.ColorRepresentations;
  using Gradients = Obtanix.ToolKit.Gradients;
  using System.ComponentModel;
  using Obtanix.Sid.Descriptors;
  using Obtanix.Localize;

  /// <summary>
  /// A panel containing a round gauge that is bound to a parameter.
  /// </summary>
  [Designer(typeof(RoundGaugePanelDesigner))]
  [Serializable]
  public partial class RoundGaugePanel : UserControl,
                                 IParameterDocumentUser,
                                 IParameterDocumentUserRegistryUser,
                                 System.IServiceProvider,
                                 IDeviceAssociate
  {
    public RoundGaugePanel()
    {
      InitializeComponent();

      // Makes every resize repaint the whole control, so the border drawn in OnPaint follows the
      // new client size.
      ResizeRedraw = true;

      SetupContextMenu();

      // Associate the icons with the control.
      _iconLabel.ImageList = ComponentImageList.Singleton;
    }

    protected override void Dispose(bool disposing)
    {
      if( !IsDisposed )
      {
        if(disposing)
        {
          if(_roundGauge != null)
          {
            // Detaches the panel from the gauge's reference-line event, so later list changes no
            // longer invalidate the panel or raise its ReferenceLinesChanged event.
            _roundGauge.ReferenceLineListChanged -= _referenceLines_ListChanged;
          }
          if(_components != null)
          {
            _components.Dispose();
          }

          // Runs the same teardown as a normal unbind: it unsubscribes from value updates, leaves
          // the polling group, clears the value label and restores the configured units.
          ParametersUnavailable(NullParameterPollingGroup.Singleton);
        }
      }

      base.Dispose( disposing );
    }



    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      _components = new System.ComponentModel.Container();
      _identifierLabel = new OrientableLabel();
      _roundGauge = new RoundGauge();
      _valueLabel = new OrientableLabel();
      _iconLabel = new Label();
      _toolTip = new ToolTip( _components );

      SuspendLayout();
      // 
      // identifierLabel
      // 
      _identifierLabel.Location = new Point(5, 4);
      _identifierLabel.Size = new Size(150, 20);
      _identifierLabel.Name = "_identifierLabel";
      _identifierLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      _identifierLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
      _identifierLabel.TextTrimming = StringTrimming.EllipsisCharacter;
      // 
      // _roundGauge
      // 
      _roundGauge.Anchor = ((AnchorStyles.Bottom
                             | AnchorStyles.Left)
                            | AnchorStyles.Right);
      _roundGauge.BackColor = System.Drawing.SystemColors.Control;
      _roundGauge.Location = new Point(15, 22);
      _roundGauge.MaximumValue = 100F;
      _roundGauge.MinimumValue = 0F;
      _roundGauge.Multiplier = 1F;
      _roundGauge.Name = "_roundGauge";
      _roundGauge.Size = new Size( 130, 130 );
      _roundGauge.TabIndex = 2;
      _roundGauge.Units = "?";
      // 
      // _valueLabel
      // 
      _valueLabel.Location = new Point(40, 155);
      _valueLabel.BackColor = SystemColors.ControlLightLight;
      _valueLabel.Name = "_valueLabel";
      _valueLabel.Size = new Size(80, 20);
      _valueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      _valueLabel.TextFormat = OrientableLabel.StringFormats.NoWrap;
      _valueLabel.TextTrimming = StringTrimming.EllipsisCharacter;
      //
      // _iconLabel
      // 
      _iconLabel.Location = new Point(20, 157);
      _iconLabel.Name = "_iconLabel";
      _iconLabel.Size = new Size(16, 16);
      _iconLabel.TabIndex = 3;
      // 
      // RoundGaugePanel
      // 
      _toolTip.ShowAlways = true;
      BackColor = SystemColors.Control;
      Controls.Add(_iconLabel);
      Controls.Add(_valueLabel);
      Controls.Add(_roundGauge);
      Controls.Add(_identifierLabel);
      Name = "RoundGaugePanel";
      Size = new Size(160, 180);
      ResumeLayout(false);
    }
  }
}
