using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
   /// <summary>
   /// Represents a visual user interface element that generates an event when clicked by the user.
   /// </summary>
   /// <remarks>
   /// <para>
   /// A momentary button is a six-state finite state machine.  Here is the table that describes
   /// the behaviors that occur when events occur.  In the below table each row represents a state,
   /// and each column represents an event intercepted by the finite state machine.
   /// </para>
   /// 
   /// <para>
   ///   STATE                                    UserInvoke                UserStop                 TimerElapsed   ValueWritten<br />
   /// -------------------------------------------------------------------------------------------------------------------------<br />
   ///   WaitForUserInvoked                       InvokeFunction            -                        -              -<br />
   ///   Invoking                                 -                         GoToInvoking_UserStopped -              GoToFunctionActive<br />
   ///   FunctionActive                           -                         StopFunction             InvokeFunction -<br />
   ///   Invoking_UserStopped                     GoToInvoking              -                        -              StopFunction<br />
   ///   Stopping                                 GoToStopping_UserInvoked  -                        -              GoToWaitForUserInvoked<br />
   ///   Stopping_UserInvoked                     -                         GoToStopping             -              InvokeFunction<br />
   /// </para>
   /// 
   /// </remarks>
   [System.ComponentModel.Designer(typeof(MomentaryButtonDesigner))]
   public class MomentaryButton : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate
   {
      /// <summary>
      /// Specifies the image that is displayed on the momentary button based on the current state of the session and application.
      /// </summary>
      /// <remarks>
      /// <para>
      /// If an image is displayed when an error state is active (ErrorImageKey), the images are set in this order:
      /// </para>
      /// 
      /// <list>
      /// <item>
      /// <term>ImageKey</term>, the default image.  Used when error or restricted image is not displayed.
      /// </item>
      /// <item>
      /// <term>ErrorImageKey</term>, the image that is displayed when the momentary button is displayed in an error state.
      /// </item>
      /// <item>
      /// <term>RestrictedImageKey</term>,  the image that is displayed when the momementary button is display in the restricted state
      /// </item>
      /// </list>
      /// </remarks>
      private const string ImageKey = "Image";
      private const string ErrorImageKey = "ErrorImage";
      private const string RestrictedImageKey = "RestrictedImage";

      /// <summary>
      /// Different external notifications that can be made to the momentary finite state machine.
      /// </summary>
      private enum Event
      {
         /// <summary>
         /// Used as the column index of _stateTable, so these values must match the column order
         /// there.
         /// </summary>
         UserInvoke = 0,
         UserStop = 1,
         TimerElapsed = 2,
         ValueWritten = 3
      }

      /// <summary>
      /// Represents the internal state of the momentary finite state machine.
      /// </summary>
      private enum State
      {
         /// <summary>
         /// Used as the row index of _stateTable, so these values must match the row order there.
         /// </summary>
         WaitForUserInvoked = 0,
         Invoking = 1,
         FunctionActive = 2,
         Invoking_UserStopped = 3,
         Stopping = 4,
         Stopping_UserInvoked = 5
      }

      #region Members associated with mouse buttons
      MouseButtons _currentMouseButton = MouseButtons.None;
      #endregion


      #region Members associated with device parameters
      //
      // Contains the name of the unique device and the name of tool's function.
      //
      private ToolParameterName _toolFunctionName = new ToolParameterName(null, ParameterName.NullParameterName);

      //
      // The function's invocation parameter.
      //
      IBasicParameter _invokeParameter = null;

      //
      // The function's type, help, name, and default value.
      //
      MomentaryFunctionDescriptor _functionDescriptor = null;
      #endregion

      #region Members associated with finite state machine
      //
      // Action methods for this finite state machine.  Each row represents a state, and each column represents an Event instance.
      //
      private readonly Action[,] _stateTable;

      //
      // The state of this finite state machine.
      //
      State _currentState = State.WaitForUserInvoked;

      void NoAction()
      {
         // This method intentionally left blank
      }
      #endregion

      #region Construction and disposal

      public MomentaryButton()
      {
         InitializeComponent();
         InitializeSecurityComponents();

         _pulseTimer.Tick += new EventHandler(_pulseTimer_Tick);

         // Each row is a State and each column an Event, so the State and Event enum values must
         // stay 0..5 and 0..3 in declaration order; reordering either enum silently routes events
         // to the wrong action.
         _stateTable = new Action[,]
         {
            //  UserInvoke,               UserStop,                 TimerElapsed,   ValueWritten
            {   InvokeFunction,           NoAction,                 NoAction,       NoAction },               // WaitForUserInvoked
            {   NoAction,                 GoToInvoking_UserStopped, NoAction,       GoToFunctionActive },     // Invoking
            {   NoAction,                 StopFunction,             InvokeFunction, NoAction },               // FunctionActive
            {   GoToInvoking,             NoAction,                 NoAction,       StopFunction },           // Invoking_UserStopped
            {   GoToStopping_UserInvoked, NoAction,                 NoAction,       GoToWaitForUserInvoked }, // Stopping
            {   NoAction,                 GoToStopping,             NoAction,       InvokeFunction }          // Stopping_UserInvoked
         };
      }

      protected override void Dispose(bool disposing)
      {
         if (!IsDisposed)
         {
            if (disposing)
            {
               if (_components != null)
               {
                  _components.Dispose();
               }

               // Aborts any pending write and resets the state while the control is torn down.
               ParametersUnavailable(NullParameterPollingGroup.Singleton);
            }
         }

         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         _button = new Button();
         SuspendLayout();
         //
         // _button
         //
         _button.AutoEllipsis = true;
         _button.Dock = DockStyle.Fill;
         _button.Enabled = false;
         _button.FlatAppearance.BorderColor = SystemColors.ButtonShadow;
         _button.FlatAppearance.MouseDownBackColor = SystemColors.Control;
         _button.FlatAppearance.MouseOverBackColor = SystemColors.Control;
         _button.ImageAlign = ContentAlignment.MiddleLeft;
         _button.Location = new Point(0, 0);
         _button.Name = "_button";
         _button.Size = new Size(113, 23);
         _button.TabIndex = 0;
         _button.Text = "Momentary";
         _button.TextImageRelation = TextImageRelation.ImageBeforeText;
         _button.UseMnemonic = false;
         //
         // MomentaryButton
         //
         Controls.Add(_button);
         Name = "MomentaryButton";
         Size = new Size(113, 23);
         ResumeLayout(false);
      }

      private void InitializeSecurityComponents()
      {
         if (_components == null)
         {
            _components = new Container();
         }

         _toolTip = new ToolTip(_components);
         _toolTip.ShowAlways = true;

         // Index 0 is the error image and index 1 the restricted image.
         _images.Add(ErrorImageKey, ComponentImageList.Singleton.Images[0]);
         _images.Add(RestrictedImageKey, ComponentImageList.Singleton.Images[1]);
      }
      #endregion

      #region Methods associated with finite state machine

      //
      // Writes the function's execute value to the device, initiating the execution of the function.
      //
      void InvokeFunction()
      {
         //
         // After function invocation, stop the timer that times the entire invoke/stop process.
         //
         _pulseTimer.Stop();

         // The user may have released the button while the stop value was being written; without
         // this check the function would restart after release. Returning here leaves the state
         // unchanged.
         if (_currentMouseButton != MouseButtons.Left)
         {
            return;
         }

         // Writing before setting the state means a throwing write leaves the previous state for
         // DispatchEvent to reset.
         WriteValue(_functionDescriptor.InvokeValue);
         _currentState = State.Invoking;
      }

      //
      // Writes the function's stop value to the device, timing out the operation and cancelation of the function.
      //
      void StopFunction()
      {
         // Stop timer that times the function activation.
         _pulseTimer.Stop();

         // Stop possible pending write of execution parameter.
         _invokeParameter.AbortWriteRequest();

         WriteValue(_functionDescriptor.DefaultValue);
         _currentState = State.Stopping;
      }


      // Executes same method for various places where the invocation of the momentary function is stopped.
      void WriteValue(string value)
      {
         // Write the local command.
         try
         {
            // Completion arrives through InvokeParameterWriteFinished, which feeds the
            // ValueWritten event back into the state machine.
            _invokeParameter.WriteValue(new TextValue(value), InvokeParameterWriteFinished, null);
         }
         catch (Exception ex)
         {
            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.CurrentCulture,
               "Error occurred while writing function invoke value for {0}\n{1}", _invokeParameter.Name, ex.ToString()));
            // Rethrowing skips the caller's following state assignment, so DispatchEvent reports
            // the error and resets the state to idle.
            throw;
         }
      }


      //
      // Handles local command value written event.
      //
      private void InvokeParameterWriteFinished(bool succeeded)
      {
         // The write may complete after the control is disposed; touching the state or showing a
         // dialog then must be skipped.
         if (IsDisposed)
            return;

         if (!succeeded)
         {
            MessageBox.Show(ParentForm, "Value could not be written to the device.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // A failed write drops the machine back to idle regardless of whether it was invoking
            // or stopping.
            _currentState = State.WaitForUserInvoked;
         }
         else
         {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.ValueWritten]);
         }
      }


      void GoToFunctionActive()
      {
         // Entered only after the invoke value has been written, so the timer measures from a
         // confirmed write.
         _currentState = State.FunctionActive;

         //
         // Start the timong of the entire invoke/stop process.
         //
         _pulseTimer.Start();
      }

      void GoToInvoking_UserStopped()
      {
         _currentState = State.Invoking_UserStopped;
      }

      void GoToInvoking()
      {
         _currentState = State.Invoking;
      }

      void GoToStopping_UserInvoked()
      {
         _currentState = State.Stopping_UserInvoked;
      }

      void GoToStopping()
      {
         _currentState = State.Stopping;
      }

      void GoToWaitForUserInvoked()
      {
         _currentState = State.WaitForUserInvoked;
      }
      #endregion




      #region Events and event handlers

      //
      // Occurs when a user presses the mouse button down on the momentary button.
      //
      void _button_MouseDown(object sender, MouseEventArgs e)
      {
         // Only the left button drives the machine; other buttons are not tracked in
         // _currentMouseButton.
         if (MouseButtons.Left == e.Button)
         {
            //
            // This is needed for potential keyboard/mouse coincidence which can lead
            // to finite state machine errors.
            //
            _currentMouseButton = MouseButtons.Left;

            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserInvoke]);
         }
      }


      //
      // Occurs when a user releases the mouse button then they are pressing down on the momementary button.
      //
      void _button_MouseUp(object sender, MouseEventArgs e)
      {
         //
         // Only respond to left mouse button.  If we respond to other buttons the
         // finite state machine becomes incorrect because the other buttons are not tracked.
         //
         if (MouseButtons.Left == e.Button)
         {
            //
            // This is needed for potential keyboard/mouse coincidence which can lead
            // to finite state machine errors.
            //
            _currentMouseButton = MouseButtons.None;

            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserStop]);
         }
      }


      void _button_KeyDown(object sender, KeyEventArgs e)
      {
         if (Keys.Space == e.KeyCode)
         {
            // Space is mapped to a left press so keyboard and mouse go through the same table row.
            _button_MouseDown(sender, new MouseEventArgs(MouseButtons.Left, 1, _button.Left, _button.Top, 0));
         }
      }

      void _button_KeyUp(object sender, KeyEventArgs e)
      {
         if (Keys.Space == e.KeyCode)
         {
            _button_MouseUp(sender, new MouseEventArgs(MouseButtons.Left, 1, _button.Left, _button.Top, 0));
         }
      }


      //
      // Occurs when the timer that determines function timeout elapses.
      //
      private void _pulseTimer_Tick(object sender, EventArgs e)
      {
         DispatchEvent(_stateTable[(int)_currentState, (int)Event.TimerElapsed]);
      }

      /// <summary>
      /// Any exception from an action resets the machine to idle so a later press can start again.
      /// </summary>
      void DispatchEvent(Action methodDelegate)
      {
         try
         {
            methodDelegate.Invoke();
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex.ToString());
            MessageBox.Show(ParentForm, "An error occurred while executing this function.  See the diagnostic log for more information.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Forced to idle without writing the default value to the device.
            _currentState = State.WaitForUserInvoked;
         }
      }
      #endregion




      #region Appearance

      /// <summary>
      /// Resetting the state here discards any in-flight invoke or stop sequence.
      /// </summary>
      void SetNormalState()
      {
         _currentState = State.WaitForUserInvoked;

         _toolTip.SetToolTip(_button, string.Empty);
         _button.FlatStyle = FlatStyle.Standard;
      }


      // Executes same method for various places where the momentary button must be placed into an error state.
      void SetInaccessibleState(string buttonText, string toolTipText, string imageKey)
      {
         _button.FlatStyle = FlatStyle.Flat;
         _button.ImageAlign = ContentAlignment.MiddleLeft;
         _button.Image = _images[imageKey];
         _button.Text = buttonText;
         _button.BackColor = SystemColors.Control;
         _button.ForeColor = SystemColors.ControlText;
         _button.UseVisualStyleBackColor = true;

         _toolTip.SetToolTip(_button, toolTipText);

         //
         // Unsubscribe from events while root node is in an error state.
         //
         _button.MouseDown -= new MouseEventHandler(_button_MouseDown);
         _button.MouseUp -= new MouseEventHandler(_button_MouseUp);
         _button.KeyDown -= new KeyEventHandler(_button_KeyDown);
         _button.KeyUp -= new KeyEventHandler(_button_KeyUp);
      }
      #endregion




      #region Error handling

      // Executes same method for various places where the momentary button must be placed into an error state.
      void SetInErrorState(string error)
      {
         // Clearing the parameter makes CanSetProperties report this error state on later property
         // changes while the button is enabled.
         _invokeParameter = null;

         SetInaccessibleState("Error", error, ErrorImageKey);
      }

      // Executes same method for various places where the momentary button must be placed into a restricted state.
      void SetRestrictedState()
      {
         SetInaccessibleState("Not Authorized", "The current security level does not allow access to this function.", RestrictedImageKey);
      }
      #endregion




      #region Supporting methods

      bool CanSetProperties
      {
         get
         {
            // Only an enabled button with no parameter is an error; a disabled one has simply not
            // received parameters yet.
            if (null == _invokeParameter && _button.Enabled)
            {
               SetInErrorState("This parameter could not be found.");
               return false;
            }

            // Checked on every property set so appearance changes cannot overwrite the restricted
            // display.
            if (null != _invokeParameter && _invokeParameter.IsWriteRestricted)
            {
               SetRestrictedState();
               return false;
            }

            return true;
         }
      }

      bool ParameterIsCompatible
      {
         get
         {
            //
            // Execution parameter must be writeable and compatible with UINT8.
            //
            IDataTypeDescriptor executionDataTypeDescriptor = _invokeParameter.Descriptor.DataTypeDescriptor;
            // Only boolean or integer invoke parameters are accepted, and they must be writeable.
            return _invokeParameter.IsWriteable && (executionDataTypeDescriptor is BooleanDescriptor || executionDataTypeDescriptor is IntegerDescriptor);
         }
      }
      #endregion

      #region Properties which represent the momentary button's appearance (attempts to emulate a Label's properties)

      /// <summary>Represents the image drawn on the momentary button based on the current value of its underlying value.</summary>
      [System.ComponentModel.Editor(typeof(ImagePropertyEditor), typeof(System.Drawing.Design.UITypeEditor))]
      [System.ComponentModel.Category("Appearance")]
      [System.ComponentModel.Description("The image to display on the button when the underlying value is true.")]
      public Image Image
      {
         set
         {
            if (_images.ContainsKey(ImageKey))
            {
               // Removing first lets a null value clear the image instead of throwing on a
               // duplicate key.
               _images.Remove(ImageKey);
            }

            if (null != value)
            {
               _images.Add(ImageKey, value);
            }

            SetImage();
            if (ImageChanged != null)
               ImageChanged(this, new EventArgs());
         }
         get
         { 
            Image normalImage;
            _images.TryGetValue(ImageKey, out normalImage);
            return normalImage;
         }
      }


      /// <summary>Represents the text displayed on the momentary button.</summary>
      [System.ComponentModel.DisplayName("Button Text")]
      [System.ComponentModel.Category("Appearance")]
      [System.ComponentModel.Description("Text for the button.")]
      public LocalizedString ButtonText
      {
         set
         {
            _buttonText = value;
            SetButtonProperties();

            if (ButtonTextChanged != null)
               ButtonTextChanged(this, new EventArgs());
         }
         get { return _buttonText; }
      }
      LocalizedString _buttonText = new LocalizedString("Button");

      [System.ComponentModel.DisplayName("Text Color")]
      [SystemColorName(KnownColor.ControlText)]
      [System.ComponentModel.Category("Appearance")]
      [System.ComponentModel.Description("Color of the button text.")]
      public SerializableColor TextColor
      {
         get
         {
            return _textColor;
         }
         set
         {
            _textColor = value;
            SetButtonProperties();
            if (TextColorChanged != null)
               TextColorChanged(this, new EventArgs());
         }
      }
      SerializableColor _textColor = RunButton.ForeColorDefault;

      [SystemColorName(KnownColor.Control)]
      [System.ComponentModel.DisplayName("Button Color")]
      [System.ComponentModel.Category("Appearance")]
      [System.ComponentModel.Description("Color of the button.")]
      public SerializableColor ButtonColor
      {
         get
         {
            return _buttonColor;
         }
         set
         {
            _buttonColor = value;
            SetButtonProperties();
            if (ButtonColorChanged != null)
               ButtonColorChanged(this, new EventArgs());
         }
      }
      SerializableColor _buttonColor = RunButton.BackColorDefault;

      [Category("Appearance")]
      [DisplayName("Font Size")]
      [Description("The font point size for the text on the button.")]
      [DefaultValue(8.25f)]
      public float FontSize
      {
         get
         {
            return _button.Font.Size;
         }
         set
         {
            _button.Font = new Font(_button.Font.FontFamily, value);
            if (FontSizeChanged != null)
               FontSizeChanged(this, new EventArgs());
         }
      }
      #endregion




      #region Properties, methods, and events associated with toolKit object
      
      [Category("Data")]
      [DisplayName("Device")]
      [Description("The name of the device that provides the parameter.")]
      [System.ComponentModel.Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
      public DeviceName DeviceName
      {
         get
         {
            return _toolFunctionName.DeviceName;
         }
         set
         {
            _toolFunctionName.DeviceName = value;

            SetButtonProperties();

            if (null != DeviceNameChanged)
               DeviceNameChanged(this, new EventArgs());
         }
      }
      public event EventHandler ButtonTextChanged;
      public event EventHandler TextColorChanged;
      public event EventHandler ButtonColorChanged;
      public event EventHandler FontSizeChanged;
      public event EventHandler ParameterNameChanged;
      public event EventHandler DeviceNameChanged;
      public event EventHandler ImageChanged;

      [Category("Data")]
      [DisplayName("Function Name")]
      [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
      public ParameterName ParameterName
      {
         get
         {
            return _toolFunctionName.ParameterName;
         }
         set
         {
            _toolFunctionName.ParameterName = value;

            SetButtonProperties();

            if (null != ParameterNameChanged)
               ParameterNameChanged(this, new EventArgs());
         }
      }
     

      #region Parameter Initialization
      public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
      {
         // Enabled before the checks so a failure shows the error state on an active button.
         _button.Enabled = true;

         _functionDescriptor = paramDocument.FunctionDescriptor(_toolFunctionName.ParameterName) as MomentaryFunctionDescriptor;
         if (null == _functionDescriptor)
         {
            SetInErrorState("The function is not available from the device's application program.");
            return;
         }

         // This is assigned before the null and hidden checks below, so an error state reached
         // further down has already cleared it again through SetInErrorState.
         _invokeParameter = paramDocument.FunctionParameter(_toolFunctionName.ParameterName, _functionDescriptor.InvokeParameterDescriptor.Name);

         //
         // Set timeout to 90% of function timeout (must be on the safe side)
         //
         _pulseTimer.Interval = (int)((_functionDescriptor.TimeoutTime * 1000) * 0.9);

         if (null == _invokeParameter || _invokeParameter.IsHidden)
         {
            SetInErrorState("The function's invocation parameter is not available from the device's application program.");
            return;
         }

         if (!ParameterIsCompatible)
         {
            SetInErrorState("The function's invocation parameter is not compatible with this component.");
            return;
         }

         SecurityLevelChanged(pollingGroup);
      }

      public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
      {
         // Pending writes are aborted before the parameter is dropped so no completion acts on a
         // stale parameter.
         if (_invokeParameter != null)
         {
            _invokeParameter.AbortWriteRequest();
            _invokeParameter = null;
         }

         _button.Enabled = false;
         SetNormalState();
      }

      public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
      {
         // No parameter means an earlier error state; it is left as is.
         if (null == _invokeParameter)
         {
            return;
         }

         if (_invokeParameter.IsWriteRestricted)
         {
            SetRestrictedState();
         }
         else
         {
            SetNormalState();

            //
            // Unregister event handlers to prevent multiple registration.
            //
            _button.MouseDown -= new MouseEventHandler(_button_MouseDown);
            _button.MouseUp -= new MouseEventHandler(_button_MouseUp);

            //
            // Register event handlers so that parameters can be written when button is clicked.
            //
            _button.MouseDown += new MouseEventHandler(_button_MouseDown);
            _button.MouseUp += new MouseEventHandler(_button_MouseUp);

            //
            // Unregister event handlers to prevent multiple registration.
            //
            _button.KeyDown -= new KeyEventHandler(_button_KeyDown);
            _button.KeyUp -= new KeyEventHandler(_button_KeyUp);

            //
            // Register event handlers so that parameters can be written when button is clicked.
            //
            _button.KeyDown += new KeyEventHandler(_button_KeyDown);
            _button.KeyUp += new KeyEventHandler(_button_KeyUp);

            SetButtonProperties();
         }
      }

      public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
      {
         registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
      }

      public void Unregister(ParameterDocumentUserRegistry registrationService)
      {
         registrationService.UnregisterParameterDocumentUser(this);
      }
      #endregion

      #endregion


      #region Properties, methods, and events associated with container

      void SetButtonProperties()
      {
         if (!CanSetProperties)
         {
            return;
         }

         if (string.IsNullOrEmpty(_buttonText.ToString()))
         {
            _button.ImageAlign = ContentAlignment.MiddleCenter;
         }
         else
         {
            _button.ImageAlign = ContentAlignment.MiddleLeft;
         }

         _button.Text = _buttonText.ToString();
         _button.BackColor = _buttonColor.DrawingColor;
         _button.ForeColor = _textColor.DrawingColor;
         // Visual style back color is only turned on for the default control color, so custom
         // colors stay visible.
         if (_button.BackColor.ToKnownColor() == KnownColor.Control)
         {
            _button.UseVisualStyleBackColor = true;
         }

         SetImage();
      }

      /// <summary>Draw the image based on the underlying value, if applicable.</summary>
      void SetImage()
      {
         if (!CanSetProperties)
         {
            return;
         }

         Image image = null;
         if (_images.ContainsKey(ImageKey))
         {
            image = _images[ImageKey];
         }

         _button.Image = image;
      }

      #endregion

      #region member variables

      Dictionary<string, Image> _images = new Dictionary<string, Image>();
      readonly Timer _pulseTimer = new Timer();
      private IContainer _components;
      private ToolTip _toolTip;
      private Button _button;
      #endregion
   }
}
