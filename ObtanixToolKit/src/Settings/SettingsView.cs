/*
 * Holds a settings editor as a tool graph node made of three parts: a localized name, the device
 * applications it is designed for and its collection of pages. A new view starts with a single
 * designed device application. The three fields are serialized by name through ISerializable, and
 * FixupOnDeserializationFinished must be called once deserialization is done so the pages are
 * given their owning view again. Pages can be shared into the view and unshared, and Dispose
 * releases the pages and leaves the view marked as disposed.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// A designed settings editor of a tool: pages of controls for the settings of one device, shown
    /// over a settings file of the device's SID specification. It starts with one empty page. Saved
    /// in tool files.
    /// </summary>
    [Serializable]
    public class SettingsView : Node, ISerializable, IView
    {
        private LocalizedString _name;
        private DeviceApplications _deviceApplications;
        private PageCollection _pages;

        public SettingsView(DeviceName deviceName, ISidDocument sidDocument)
        {
            _name = new LocalizedString(deviceName.DefaultName);
            _deviceApplications = new DeviceApplications(new DesignedDeviceApplication(deviceName, sidDocument));
            _pages = new PageCollection(this);
            _pages.InsertNewPageAt(0);
        }

        /// <summary>
        /// The keys read here must match the keys written in GetObjectData.
        /// </summary>
        protected SettingsView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _name = (LocalizedString)info.GetValue("_name", typeof(LocalizedString));
            _deviceApplications = (DeviceApplications)info.GetValue("_deviceApplications", typeof(DeviceApplications));
            _pages = (PageCollection)info.GetValue("_pages", typeof(PageCollection));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_deviceApplications", _deviceApplications);
            info.AddValue("_pages", _pages);
        }

        public void FixupOnDeserializationFinished()
        {
            _pages.FixupOnDeserializationFinished(this);
        }

        public LocalizedString Name
        {
            get { return _name; }
            set
            {
                _name = value;
                // Renaming through this setter raises NotifyChanged; assigning to _name directly
                // would not.
                NotifyChanged();
            }
        }

        public PageCollection Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// The SID specification of the device whose settings the editor shows.
        /// </summary>
        public string Specification
        {
            // Reads the first device application, which the constructor always creates for a new
            // view.
            get { return _deviceApplications[0].Specification; }
        }

        public DeviceApplications DeviceApplications
        {
            get { return _deviceApplications; }
        }

        public DesignedDeviceApplication GetDeviceApplication(DeviceName deviceName)
        {
            return _deviceApplications[deviceName];
        }

        public bool IsDisposed
        {
            // Dispose sets _pages to null, so a disposed view is recognised by its missing page
            // collection, and Pages then returns null.
            get { return _pages == null; }
        }

        public void AddShare(Page page)
        {
            _pages.AddPage(page);
        }

        /// <summary>
        /// Replaces the shared page by a shallow copy at the same index and then deletes the shared
        /// instance. The view keeps its page order and the page's content but no longer holds the
        /// shared page itself. A page that is not in the collection is ignored.
        /// </summary>
        public void RemoveShare(Page page)
        {
            if (!_pages.Contains(page))
            {
                return;
            }
            _pages.InsertPageAt(_pages.GetIndexOf(page), page.ShallowCopy());
            _pages.DeletePage(page);
        }

        public override string ToString()
        {
            return _name.ToString();
        }

        public override void Dispose()
        {
            base.Dispose();
            // The null check makes any further Dispose call leave the pages alone.
            if (_pages != null)
            {
                _pages.Dispose();
                _pages = null;
            }
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderSettingsView(_name, IsShared, _deviceApplications);
        }
    }
}
