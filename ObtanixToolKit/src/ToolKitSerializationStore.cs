using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The tool's components copied on a design surface: copies of their descriptors, taken as
    /// they are added. Closing the store serializes them, so that the store itself can go to the
    /// clipboard or a stream; each deserialization makes new controls (in design mode, sited in
    /// the container) from new copies of them. Member values added are put back on the components
    /// of the same name when the store is deserialized to a container.
    /// </summary>
    [Serializable]
    public class ToolKitSerializationStore : SerializationStore, ISerializable
    {
        private readonly Guid _identifier;
        private byte[] _data;
        [NonSerialized] private IServiceProvider _provider;
        [NonSerialized] private List<IControlDescriptor> _descriptors = new List<IControlDescriptor>();
        [NonSerialized] private List<KeyValuePair<string, KeyValuePair<PropertyDescriptor, object>>> _members = new List<KeyValuePair<string, KeyValuePair<PropertyDescriptor, object>>>();

        public ToolKitSerializationStore(IServiceProvider provider)
        {
            _provider = provider;
            _identifier = Guid.NewGuid();
        }

        protected ToolKitSerializationStore(SerializationInfo info, StreamingContext context)
        {
            _identifier = (Guid)info.GetValue("Identifier", typeof(Guid));
            _data = (byte[])info.GetValue("Data", typeof(byte[]));
            _descriptors = new List<IControlDescriptor>();
            _members = new List<KeyValuePair<string, KeyValuePair<PropertyDescriptor, object>>>();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Close();
            info.AddValue("Identifier", _identifier);
            info.AddValue("Data", _data);
        }

        /// <summary>
        /// Tells copies of this store (through the clipboard) from others.
        /// </summary>
        public Guid Identifier
        {
            get { return _identifier; }
        }

        public override ICollection Errors
        {
            get { return new object[0]; }
        }

        /// <summary>
        /// Adds the controls; one inside another added is copied with it, not again.
        /// </summary>
        public void AddObjects(List<Control> controls)
        {
            foreach (Control control in controls)
            {
                if (!controls.Exists(other => other != control && other.Contains(control)))
                {
                    AddObject(control);
                }
            }
        }

        /// <summary>
        /// Adds a control of the tool (one whose tag is its descriptor); other objects are not the
        /// tool's and are left out.
        /// </summary>
        public void AddObject(object value)
        {
            Control control = value as Control;
            IControlDescriptor descriptor = control == null ? null : control.Tag as IControlDescriptor;
            if (descriptor != null && _data == null)
            {
                _descriptors.Add(descriptor.DeepCopy());
            }
        }

        /// <summary>
        /// Keeps the member's value on the component now, for DeserializeTo.
        /// </summary>
        public void AddMember(object owningObject, MemberDescriptor member, bool absolute)
        {
            IComponent component = owningObject as IComponent;
            PropertyDescriptor property = member as PropertyDescriptor;
            if (component != null && component.Site != null && property != null)
            {
                _members.Add(new KeyValuePair<string, KeyValuePair<PropertyDescriptor, object>>(component.Site.Name,
                    new KeyValuePair<PropertyDescriptor, object>(property, property.GetValue(component))));
            }
        }

        /// <summary>
        /// Serializes the descriptors added; nothing can be added after.
        /// </summary>
        public override void Close()
        {
            if (_data != null)
            {
                return;
            }
            DocumentSerializationContext context = new DocumentSerializationContext(ToolDocument.CurrentVersion);
            using (MemoryStream stream = new MemoryStream())
            {
                CreateFormatter(context).Serialize(stream, _descriptors.ToArray());
                _data = stream.ToArray();
            }
        }

        public override void Save(Stream stream)
        {
            Close();
            new BinaryFormatter().Serialize(stream, this);
        }

        public static ToolKitSerializationStore Load(Stream stream, IServiceProvider provider)
        {
            ToolKitSerializationStore store = (ToolKitSerializationStore)new BinaryFormatter().Deserialize(stream);
            store._provider = provider;
            return store;
        }

        /// <summary>
        /// New controls from the descriptors added to this store, sited on the provider's design
        /// surface.
        /// </summary>
        public ICollection GetControls(IServiceProvider provider)
        {
            List<IControlDescriptor> copies = _descriptors.ConvertAll(descriptor => descriptor.DeepCopy());
            return CreateControls(copies, provider, Container(provider));
        }

        /// <summary>
        /// New controls from the descriptors serialized, sited on the provider's design surface.
        /// </summary>
        public ICollection Deserialize(IServiceProvider provider)
        {
            return CreateControls(ReadDescriptors(), provider, Container(provider));
        }

        public ICollection Deserialize(IServiceProvider provider, IContainer container)
        {
            return CreateControls(ReadDescriptors(), provider, container);
        }

        /// <summary>
        /// Sites the new controls in the container, and puts the member values kept back on the
        /// components of the container that bear their names.
        /// </summary>
        public void DeserializeTo(IServiceProvider provider, IContainer container, bool validateRecycledTypes, bool applyDefaults)
        {
            CreateControls(ReadDescriptors(), provider, container);
            foreach (KeyValuePair<string, KeyValuePair<PropertyDescriptor, object>> member in _members)
            {
                IComponent component = container.Components[member.Key];
                if (component != null && !member.Value.Key.IsReadOnly)
                {
                    member.Value.Key.SetValue(component, member.Value.Value);
                }
            }
        }

        private List<IControlDescriptor> ReadDescriptors()
        {
            Close();
            DocumentSerializationContext context = new DocumentSerializationContext(ToolDocument.CurrentVersion);
            IControlDescriptor[] descriptors;
            using (MemoryStream stream = new MemoryStream(_data))
            {
                descriptors = (IControlDescriptor[])CreateFormatter(context).Deserialize(stream);
            }
            context.FinishDeserialization();
            return new List<IControlDescriptor>(descriptors);
        }

        private static IContainer Container(IServiceProvider provider)
        {
            IDesignerHost host = provider == null ? null : (IDesignerHost)provider.GetService(typeof(IDesignerHost));
            return host == null ? null : host.Container;
        }

        /// <summary>
        /// The controls in design mode; the services they ask for are those of the page view the
        /// surface designs, where there is one.
        /// </summary>
        private static ICollection CreateControls(List<IControlDescriptor> descriptors, IServiceProvider provider, IContainer container)
        {
            IDesignerHost host = provider == null ? null : (IDesignerHost)provider.GetService(typeof(IDesignerHost));
            IServiceProvider controlServices = (host == null ? null : host.RootComponent as IServiceProvider) ?? provider;
            List<Control> controls = new List<Control>();
            foreach (IControlDescriptor descriptor in descriptors)
            {
                Control control = descriptor.CreateControl(true, controlServices);
                if (container != null)
                {
                    PageView.AddToContainer(container, control);
                }
                controls.Add(control);
            }
            return controls;
        }

        private static BinaryFormatter CreateFormatter(DocumentSerializationContext context)
        {
            return new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone, context));
        }
    }
}
