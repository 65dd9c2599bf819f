/*
 * WinForms button set up through designer properties. Each property setter stores its value and
 * raises its own change event. A click launches Command with CommandArguments through
 * Process.Start. Text, colors, font size and image are passed on to the base Button properties,
 * with colors wrapped in SerializableColor. When a launch fails, it is traced and the user gets a
 * message box, so the exception does not propagate.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Obtanix.ToolKit.ColorRepresentations;
using LS = Obtanix.Localize.LocalizedString;


namespace Obtanix.ToolKit.Tool
{

    [Designer(typeof(RunButtonDesigner))]
    public class RunButton : Button
    {
        /// <summary>
        /// The hex literal is larger than int.MaxValue, so unchecked reuses its bits as a negative
        /// int, the form in which Win32Exception.NativeErrorCode reports errors.
        /// </summary>
        private const int NoBrowserErrorCode = unchecked((int)0x800401F5);

        private IContainer components;
        /// <summary>
        /// Localized text; the button's Text is set from its ToString result in the ButtonText
        /// setter.
        /// </summary>
        private LS _buttonText;
        private string _command;
        private string _commandArguments;


        public RunButton()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// By default the image sits left of centered text; the ButtonText setter centers the image
        /// when the text is empty.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.ImageAlign = ContentAlignment.MiddleLeft;
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.TextImageRelation = TextImageRelation.ImageBeforeText;
        }


        /// <summary>
        /// Each event is raised after its property's setter has applied the value, with this button
        /// as sender and empty EventArgs.
        /// </summary>
        public event EventHandler CommandChanged;
        public event EventHandler CommandArgumentsChanged;
        public event EventHandler ButtonTextChanged;
        public event EventHandler TextColorChanged;
        public event EventHandler ButtonColorChanged;
        public event EventHandler FontSizeChanged;
        public event EventHandler ImageChanged;


        [Category(@"Data")]
        [Description(@"URI/Process to be run.")]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        public string Command
        {
            get { return _command; }
            set
            {
                _command = value;
                if (CommandChanged != null)
                    CommandChanged(this, new EventArgs());
            }
        }

        [Category(@"Data")]
        [DisplayName(@"Command Arguments")]
        [Description(@"Process arguments (optional).")]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        public string CommandArguments
        {
            get { return _commandArguments; }
            set
            {
                _commandArguments = value;
                if (CommandArgumentsChanged != null)
                    CommandArgumentsChanged(this, new EventArgs());
            }
        }

        [Category(@"Appearance")]
        [DisplayName(@"Button Text")]
        [Description(@"Text for the button.")]
        public LS ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                // Example: empty ButtonText puts the image in the middle of the button; any
                // non-empty text moves the image to the left, and the text follows it.
                ImageAlign = String.IsNullOrEmpty(_buttonText.ToString()) ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
                Text = _buttonText.ToString();
                if (ButtonTextChanged != null)
                    ButtonTextChanged(this, new EventArgs());
            }
        }

        public static readonly SerializableColor ForeColorDefault = new SerializableColor(Control.DefaultForeColor);

        [Category(@"Appearance")]
        [SystemColorName(KnownColor.ControlText)]
        [DisplayName(@"Text Color")]
        [Description(@"Color of the button text.")]
        public SerializableColor TextColor
        {
            // Every read builds a new SerializableColor from ForeColor; the setter uses only the
            // DrawingColor of what it is given.
            get { return new SerializableColor(ForeColor); }
            set
            {
                ForeColor = value.DrawingColor;
                if (TextColorChanged != null)
                    TextColorChanged(this, new EventArgs());
            }
        }

        public static readonly SerializableColor BackColorDefault = new SerializableColor(Control.DefaultBackColor);

        [Category(@"Appearance")]
        [SystemColorName(KnownColor.Control)]
        [DisplayName(@"Button Color")]
        [Description(@"Color of the button.")]
        public SerializableColor ButtonColor
        {
            get { return new SerializableColor(BackColor); }
            set
            {
                BackColor = value.DrawingColor;
                if (ButtonColorChanged != null)
                    ButtonColorChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// DefaultValue only tells the designer when to skip serializing; it does not set the
        /// initial font size.
        /// </summary>
        [DefaultValue(8.25f)]
        [Category(@"Appearance")]
        [DisplayName(@"Font Size")]
        [Description(@"The font point size for the text on the button.")]
        public float FontSize
        {
            get { return Font.Size; }
            set
            {
                // This Font constructor uses the regular style, so a bold or italic font loses
                // that style when the size changes.
                Font = new Font(Font.FontFamily, value);
                if (FontSizeChanged != null)
                    FontSizeChanged(this, new EventArgs());
            }
        }

        [Category(@"Appearance")]
        [Description(@"The image displayed on the button."), Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        public new Image Image
        {
            get { return base.Image; }
            set
            {
                base.Image = value;
                if (ImageChanged != null)
                    ImageChanged(this, new EventArgs());
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Base handling runs first, so Click subscribers run before the command starts.
            base.OnClick(e);
            // A null or empty Command means the click does nothing beyond the normal Click event.
            if (!string.IsNullOrEmpty(Command))
            {
                try
                {
                    // Any exception from starting the process is caught below, so a failed launch
                    // never leaves OnClick.
                    Process.Start(Command, CommandArguments);
                }
                catch (Exception ex)
                {
                    if (ex is Win32Exception)
                    {
                        // Only this native error code adds an extra trace line before the general
                        // failure trace.
                        if ((ex as Win32Exception).NativeErrorCode == NoBrowserErrorCode)
                        {
                            Trace.WriteLine(@"Browser isn't registered properly");
                        }
                    }
                    Trace.WriteLine(String.Format("Failed to execute command. Command: '{0}', CommandArguments: '{1}', Message: '{2}', \n{3}",
                        Command, CommandArguments, ex.Message, ex.StackTrace));
                    // The user sees only a general notice pointing to the diagnostic log; the
                    // command, arguments, message and stack trace are in the trace written above.
                    MessageBox.Show("Failed to execute command.\n\nSelect 'Help' and then 'Diagnostic Log...' from the menu for details.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }
    }

}
