using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A special button that directs to a target page.
    /// </summary>
    [Designer(typeof(NavigationButtonDesigner))]
    public class NavigationButton : Button
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationButton"/> class.
        /// </summary>
        public NavigationButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parent whose PageDeleted event this button is subscribed to. It is set only when that
        /// parent offers an IPagesService, so it can lag behind Parent.
        /// </summary>
        private object _parent;
        /// <summary>
        /// Guid.Empty means no target page. Clicking does nothing, and the text and look are not
        /// changed.
        /// </summary>
        private Guid _pageGuid = Guid.Empty;

        /// <summary>
        /// Gets or sets the page this button navigates to.
        /// </summary>
        /// <value>The page navigated to.</value>
        [Description("The page navigated to when the button is selected.")]
        [Category("Behavior")]
        [Editor(typeof(PageEditor), typeof(UITypeEditor))]
        public Page Page
        {
            // This is looked up from the page collection on every read, so it returns null while
            // the button has no page service or the guid is unknown.
            get { return GetPage(); }
            set 
            {
                if (value != null)
                {
                    // Only the guid is stored. Going through PageGuid raises PageGuidChanged.
                    PageGuid = value.Guid;
                }
                else
                {
                    PageGuid = Guid.Empty;
                }
            }
        }

        private LocalizedString _buttonText = null;

        /// <summary>
        /// Gets or sets the button text.
        /// </summary>
        /// <value>The text for the button.</value>
        [Description("Text for the button.")]
        [DisplayName("Button Text")]
        [Category("Appearance")]
        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;

                // ToString is called on the new value, so assigning null throws before Text is
                // touched. With empty text the image is centred; otherwise it sits left of the
                // text.
                if (String.IsNullOrEmpty(_buttonText.ToString()))
                {
                    ImageAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    ImageAlign = ContentAlignment.MiddleLeft;
                }

                Text = _buttonText.ToString();

                if (ButtonTextChanged != null)
                {
                    ButtonTextChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        /// <value>The color of the text on the button.</value>
        [Description("Color of the button text.")]
        [DisplayName("Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        [Category("Appearance")]
        public SerializableColor TextColor
        {
            // A new SerializableColor wraps ForeColor on each read. Changing the returned object
            // does not recolour the button.
            get { return new SerializableColor(ForeColor); }
            set
            {
                ForeColor = value.DrawingColor;

                if (TextColorChanged != null)
                {
                    TextColorChanged(this, new EventArgs());
                }
            }
        }

         /// <summary>
        /// Gets or sets the button color.
        /// </summary>
        /// <value>The color of the button.</value>
        [Description("Color of the button.")]
        [DisplayName("Button Color")]
        [SystemColorName(KnownColor.Control)]
        [Category("Appearance")]
        public SerializableColor ButtonColor
        {
            get { return new SerializableColor(BackColor); }
            set 
            {
                BackColor = value.DrawingColor;

                if (ButtonColorChanged != null)
                {
                    ButtonColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        [DefaultValue(8.25F)]
        [Category("Appearance")]
        public float FontSize
        {
            get { return Font.Size; }
            set 
            {
                // Only the size changes. The family is kept, but style such as bold is not carried
                // over into the new Font.
                Font = new Font(Font.FontFamily, value);

                if (FontSizeChanged != null)
                {
                    FontSizeChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value></value>
        /// <returns>The <see cref="T:System.Drawing.Image"></see> that is displayed on a button control.</returns>
        [Description("The image displayed on the button.")]
        [Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
        [Category("Appearance")]
        public new Image Image
        {
            get
            {
                // This hides Button.Image so the designer uses ImagePropertyEditor and
                // ImageChanged fires on set.
                return base.Image;
            }
            set
            {
                base.Image = value;
                if (ImageChanged != null)
                {
                    ImageChanged(this, new EventArgs());
                }
            }
        }

        #region Events

        /// <summary>
        /// Occurs when PageGuid has changed.
        /// </summary>
        public event EventHandler PageGuidChanged;

        /// <summary>
        /// Occurs when [button text changed].
        /// </summary>
        public event EventHandler ButtonTextChanged;

        /// <summary>
        /// Occurs when [text color changed].
        /// </summary>
        public event EventHandler TextColorChanged;

        /// <summary>
        /// Occurs when [button color changed].
        /// </summary>
        public event EventHandler ButtonColorChanged;

        /// <summary>
        /// Occurs when [font size changed].
        /// </summary>
        public event EventHandler FontSizeChanged;

        /// <summary>
        /// Occurs when the image has changed.
        /// </summary>
        public event EventHandler ImageChanged;

        #endregion

        /// <summary>
        /// Occurs when [on page deleted].
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="changed">The changed.</param>
        private void OnPageDeleted(PageCollection owner, Page changed)
        {
            // Page is resolved through the current collection. Comparing against the deleted page
            // relies on GetPage returning that same instance.
            if (changed == Page)
            {
                // Nullify the page.
                _pageGuid = Guid.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // This unsubscribes from the recorded parent's collection, which is the one
                // subscribed in OnParentChanged.
                IPagesService pages = GetPagesService(_parent);
                if (pages != null && pages.PageCollection != null)
                {
                    pages.PageCollection.PageDeleted -= OnPageDeleted;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleCenter;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            Text = "Page ?";
        }

        /// <summary>
        /// Gets or sets the page guid this button navigates to.
        /// </summary>
        /// <value>The page guid navigated to.</value>
        public Guid PageGuid
        {
            get { return _pageGuid; }
            set
            {
                _pageGuid = value;

                if (PageGuidChanged != null)
                {
                    // Send an event to notify classes that use this class of the property change.
                    PageGuidChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.ParentChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // The service of the new Parent and that of the previously recorded parent are both
            // looked up before anything is switched.
            IPagesService currentPages = GetPagesService(Parent);
            IPagesService currentPagesInner = GetPagesService(_parent);

            // When the new parent has no page service, nothing changes: the old subscription and
            // _parent are kept.
            if (currentPages != null && _parent != Parent)
            {
                if (currentPagesInner != null)
                    currentPagesInner.PageCollection.PageDeleted -= OnPageDeleted;

                // Subscribe to the new PagesServices's PageCollection.PageDeleted event:
                currentPages.PageCollection.PageDeleted += OnPageDeleted;

                // Now check that the assigned Guid still exist and if not then nullify it.
                if (_pageGuid != Guid.Empty && currentPages.PageCollection.GetPage(_pageGuid) == null)
                    _pageGuid = Guid.Empty;

                // Now store a ref to the parent:
                _parent = Parent;
            }
        }

        /// <summary>
        /// Gets the page that the navigation button will go to when 
        /// it is selected.
        /// </summary>
        /// <value>The page to navigate to.</value>
        private Page GetPage()
        {
            // This uses _parent, not Parent, so the lookup matches the collection being watched
            // for deletions.
            IPagesService currentPages = GetPagesService(_parent);

            if (currentPages != null && currentPages.PageCollection != null)
                return currentPages.PageCollection.GetPage(_pageGuid);
            else
                return null;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Click"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // base.OnClick runs first, so Click handlers see the button before navigation. An
            // empty guid skips navigation entirely.
            if (_pageGuid != Guid.Empty)
            {
                IPagesService currentPages = GetPagesService(Parent);
                if (currentPages != null)
                {
                    // GetPage can return null here if _parent has no service or the page is gone;
                    // that null is passed to GoToPage as is.
                    currentPages.GoToPage(GetPage());
                }
            }
        }

        /// <summary>
        /// Gets the pages service for a given object.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        private IPagesService GetPagesService(object parent)
        {
            // Parents that are not IServiceProvider yield null. A provider without the service
            // also gives null through the cast.
            IServiceProvider provider = parent as IServiceProvider;
            if (provider == null)
            {
                return null;
            }

            return (IPagesService)provider.GetService(typeof(IPagesService));
        }
    }
}
