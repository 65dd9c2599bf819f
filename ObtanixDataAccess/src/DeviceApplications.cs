/*
 * Keeps an ordered list of designed device applications and turns changes on its members into
 * list-level events. Add, Insert, the int indexer setter and Remove attach or detach the list's
 * handlers on each member's Renamed and PropertyChanged events, and raise ToolDeviceAdded or
 * ToolDeviceRemoved. The two handlers re-raise member events as ToolDeviceRenamed and
 * ToolDevicePropertyChanged. Serialization stores only the inner list, and OnDeserialization
 * reattaches the handlers once the object graph is rebuilt. Each descriptor lookup goes to the
 * first member whose ContainsDescriptor accepts the tool parameter name, and returns that member's
 * answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{

    /// <summary>
    /// Exposes a DeviceApplications collection together with a lookup of a single application by
    /// device name.
    /// </summary>
    public interface IDeviceApplicationsProvider
    {
        DeviceApplications DeviceApplications { get; }
        DesignedDeviceApplication GetDeviceApplication(DeviceName deviceName);
    }

    [PublicAPI]
    [Serializable]
    public class DeviceApplications :
        ISerializable,
        IDeserializationCallback,
        IDescriptorProvider,
        IDisposable,
        IList<DesignedDeviceApplication>
    {
        public DeviceApplications() { }

        /// <summary>
        /// Goes through Add, so the first member is subscribed at once. ToolDeviceAdded is raised
        /// too, but no listener can be attached yet at that point.
        /// </summary>
        public DeviceApplications(DesignedDeviceApplication deviceApplication)
        {
            Add(deviceApplication);
        }

        /// <summary>
        /// Disposes each member, which detaches that member from its DeviceName. The list's own
        /// handlers on the members stay attached.
        /// </summary>
        public void Dispose()
        {
            foreach (DesignedDeviceApplication deviceApplication in _designedDeviceApplications)
            {
                deviceApplication.Dispose();
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the inner list is stored; subscribers to this list's events are not.
            info.AddValue("_designedDeviceApplications", _designedDeviceApplications);
        }

        /// <summary>
        /// The list is taken as stored. Objects returned by GetValue may not be fully populated
        /// while this constructor runs, so attaching handlers waits for OnDeserialization.
        /// </summary>
        public DeviceApplications(SerializationInfo info, StreamingContext context)
        {
            _designedDeviceApplications =
                (List<DesignedDeviceApplication>)info.GetValue("_designedDeviceApplications", typeof(List<DesignedDeviceApplication>));
        }
        /// <summary>
        /// Runs after the whole graph is deserialized. Without it, renamed or changed members would
        /// raise nothing through this list.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            foreach (var d in _designedDeviceApplications)
            {
                d.Renamed += DeviceRenamed;
                d.PropertyChanged += ToolDevice_PropertyChanged;
            }
        }

        #region private fields

        /// <summary>
        /// Holds members in insertion order. Changing it directly would bypass the subscriptions
        /// and the Added and Removed events that the members below maintain.
        /// </summary>
        private List<DesignedDeviceApplication> _designedDeviceApplications = new List<DesignedDeviceApplication>();

        #endregion

        #region public events

        /// <summary>
        /// Occurs when a <see cref="DesignedDeviceApplication"/> is added to this DeviceApplications.
        /// </summary>
        public event Action<DesignedDeviceApplication> ToolDeviceAdded;

        /// <summary>
        /// Occurs when a <see cref="DesignedDeviceApplication"/> is removed from this DeviceApplications.
        /// </summary>
        public event Action<DesignedDeviceApplication> ToolDeviceRemoved;

        /// <summary>
        /// Occurs when a <see cref="DesignedDeviceApplication"/> contained in this DeviceApplications is renamed.
        /// </summary>
        public event Action<DesignedDeviceApplication, string> ToolDeviceRenamed;

        /// <summary>
        /// Re-raises a member's PropertyChanged with the member as sender, not this list.
        /// </summary>
        public event PropertyChangedEventHandler ToolDevicePropertyChanged;

        #endregion

        /// <summary>
        /// Gets the DesignedDeviceApplication in this DeviceApplications with the given name.
        /// </summary>
        public DesignedDeviceApplication this[DeviceName toolDeviceName]
        {
            // Linear scan using DeviceName.Equals. The first equal member wins, and null means no
            // match.
            get
            {
                foreach (DesignedDeviceApplication deviceApplication in _designedDeviceApplications)
                {
                    if (deviceApplication.Name.Equals(toolDeviceName))
                    {
                        return deviceApplication;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the DesignedDeviceApplication in this DeviceApplications with the given name.
        /// </summary>
        public DesignedDeviceApplication this[string toolDeviceName]
        {
            // Same scan as the DeviceName indexer, but compares through Matches against a string.
            // Returns null when no member matches.
            get
            {
                foreach (DesignedDeviceApplication deviceApplication in _designedDeviceApplications)
                {
                    if (deviceApplication.Name.Matches(toolDeviceName))
                    {
                        return deviceApplication;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Determines if any of the DesignedDeviceApplications in this DeviceApplications have SID specification matching the given string.
        /// </summary>
        public bool SpecificationSupported(string specName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                // Compares exactly, with string Equals, against each member's description
                // specification, not its cached Specification property. It stops at the first hit.
                if (designedDeviceApplication.SidDescription.SidSpecification.Equals(specName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if any of the DesignedDeviceApplications in this DeviceApplications have a name equal to the given name.
        /// </summary>
        public bool ContainsDevice(DeviceName deviceName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.Name.Equals(deviceName))
                {
                    return true;
                }
            }
            return false;
        }

        private void DeviceRenamed(DesignedDeviceApplication toolDevice, string oldName)
        {
            ToolDeviceRenamed?.Invoke(toolDevice, oldName);
        }

        private void ToolDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ToolDevicePropertyChanged?.Invoke(sender, e);
        }

        #region IList<DesignedDeviceApplication> Members

        public int IndexOf(DesignedDeviceApplication item)
        {
            return _designedDeviceApplications.IndexOf(item);
        }

        /// <summary>
        /// This subscribes the member and raises ToolDeviceAdded like Add does.
        /// </summary>
        public void Insert(int index, DesignedDeviceApplication item)
        {
            // Handlers are attached before the item enters the list. The event fires last, once
            // the item sits at its index.
            item.Renamed += DeviceRenamed;
            item.PropertyChanged += ToolDevice_PropertyChanged;
            _designedDeviceApplications.Insert(index, item);
            ToolDeviceAdded?.Invoke(item);
        }

        public void RemoveAt(int index)
        {
            // Routes through Remove so handlers are detached and ToolDeviceRemoved is raised. The
            // list indexer checks the index first and throws when it is out of range.
            Remove(_designedDeviceApplications[index]);
        }

        DesignedDeviceApplication IList<DesignedDeviceApplication>.this[int index]
        {
            // The explicit interface indexer forwards to the public one, so both paths keep the
            // same subscription and event handling.
            get { return this[index]; }
            set
            {
                this[index] = value;
            }
        }
        public DesignedDeviceApplication this[int index]
        {
            get { return _designedDeviceApplications[index]; }
            // The old member is unsubscribed and the new one subscribed, and removed and added
            // events are raised.
            set
            {
                // If value is the same instance as old, it is unsubscribed, subscribed again, and
                // reported as both removed and added. Removed is always raised before Added.
                var old = _designedDeviceApplications[index];
                old.Renamed -= DeviceRenamed;
                old.PropertyChanged -= ToolDevice_PropertyChanged;
                _designedDeviceApplications[index] = value;
                value.Renamed += DeviceRenamed;
                value.PropertyChanged += ToolDevice_PropertyChanged;
                ToolDeviceRemoved?.Invoke(old);
                ToolDeviceAdded?.Invoke(value);
            }
        }

        #endregion

        #region ICollection<DeviceApplication> Members

        public void Add(DesignedDeviceApplication toolDevice)
        {
            // Duplicates are not rejected. Adding one instance twice attaches two handlers, so
            // each rename of it is reported twice.
            _designedDeviceApplications.Add(toolDevice);
            toolDevice.Renamed += DeviceRenamed;
            toolDevice.PropertyChanged += ToolDevice_PropertyChanged;
            ToolDeviceAdded?.Invoke(toolDevice);
        }

        public void Remove(DesignedDeviceApplication toolDevice)
        {
            // Handlers are detached and ToolDeviceRemoved fires even when the item was not in the
            // list. List.Remove drops only the first occurrence.
            toolDevice.Renamed -= DeviceRenamed;
            toolDevice.PropertyChanged -= ToolDevice_PropertyChanged;
            _designedDeviceApplications.Remove(toolDevice);
            ToolDeviceRemoved?.Invoke(toolDevice);
        }

        public void Clear()
        {
            // Detaches every member, but raises no ToolDeviceRemoved and does not dispose the
            // members.
            foreach (var observable in _designedDeviceApplications)
            {
                observable.Renamed -= DeviceRenamed;
                observable.PropertyChanged -= ToolDevice_PropertyChanged;
            }
            _designedDeviceApplications.Clear();
        }

        public int Count => _designedDeviceApplications.Count;

        public bool IsReadOnly => false;

        public bool Contains(DesignedDeviceApplication item)
        {
            return _designedDeviceApplications.Contains(item);
        }

        public void CopyTo(DesignedDeviceApplication[] array, int arrayIndex)
        {
            _designedDeviceApplications.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The ICollection form unsubscribes the member and raises ToolDeviceRemoved only when the
        /// item was in the list.
        /// </summary>
        bool ICollection<DesignedDeviceApplication>.Remove(DesignedDeviceApplication item)
        {
            if (!_designedDeviceApplications.Contains(item))
            {
                return false;
            }
            Remove(item);
            return true;
        }

        #endregion

        #region IEnumerable<DeviceApplication> Members

        IEnumerator<DesignedDeviceApplication> IEnumerable<DesignedDeviceApplication>.GetEnumerator()
        {
            // List.GetEnumerator returns a struct enumerator that also implements the generic
            // interface. The non-generic method boxes it, so this cast succeeds.
            return (IEnumerator<DesignedDeviceApplication>)GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return _designedDeviceApplications.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Checks if a ToolParameterName composed of the device name and the parameter name of a parameter that exists in
        /// the SID of a designed device and returns the IParameterDescriptor of that parameter.
        /// </summary>
        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
        {
            // Only a member whose name equals the tool parameter's device name, and whose document
            // holds the parameter, qualifies. The first such member answers, and later members are
            // not tried.
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    return designedDeviceApplication.Descriptor(toolParameterName);
                }
            }
            return null;
        }

        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    // If that member holds the name only in another category, null is returned
                    // here without trying later members.
                    return designedDeviceApplication.ParameterDescriptor(toolParameterName);
                }
            }
            return null;
        }

        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    return designedDeviceApplication.LookupTableDescriptor(toolParameterName);
                }
            }
            return null;
        }

        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    return designedDeviceApplication.ArrayDescriptor(toolParameterName);
                }
            }
            return null;
        }

        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    return designedDeviceApplication.EventStatusDescriptor(toolParameterName);
                }
            }
            return null;
        }

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    return designedDeviceApplication.FunctionDescriptor(toolParameterName);
                }
            }
            return null;
        }

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    return designedDeviceApplication.LogicManagerDescriptor(toolParameterName);
                }
            }
            return null;
        }

        public StructureParameterDescriptor StructureParameterDescriptor(ToolParameterName toolParameterName)
        {
            foreach (var designedDeviceApplication in _designedDeviceApplications)
            {
                if (designedDeviceApplication.ContainsDescriptor(toolParameterName))
                {
                    return designedDeviceApplication.StructureParameterDescriptor(toolParameterName);
                }
            }
            return null;
        }

        public override string ToString()
        {
            // Returns an empty string rather than describing the members.
            return string.Empty;
        }
    }
}
