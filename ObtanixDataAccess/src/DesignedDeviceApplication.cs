/*
 * Wraps one device's name and SID data, and answers parameter lookups against its SID document.
 * Every constructor subscribes to the DeviceName's Renamed event and re-raises it as this object's
 * own Renamed, with this object as sender. FixDeviceName moves that subscription to another name
 * instance, and Dispose drops it. The specification string is cached in _specification from either
 * a SidDescription or an ISidDocument, and the SidDocument setter refreshes it together with the
 * description. ContainsDescriptor, Descriptor and the typed lookups all require a matching device
 * name and a non-null document, then search the document's eight descriptor collections.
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
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    [Serializable]
    [PublicAPI]
    public class DesignedDeviceApplication :
        ISerializable,
        IDisposable,
        IDescriptorProvider,
        INotifyPropertyChanged
    {
        /// <summary>
        /// After FixDeviceName this instance may be shared with other applications, so one rename
        /// on it reaches every application subscribed to it.
        /// </summary>
        private DeviceName _name;
        /// <summary>
        /// Set by every constructor. It is replaced when a non-null document is assigned, or
        /// through the SidDescription setter.
        /// </summary>
        private SidDescription _sidDescription;
        /// <summary>
        /// Null when the object was built from a SidDescription alone or was deserialized, because
        /// GetObjectData does not store it. Every descriptor lookup then returns null, and
        /// VisibleParameters returns an empty sequence.
        /// </summary>
        private ISidDocument _sidDocument;
        /// <summary>
        /// Cached specification string. It is taken from the description or the document at
        /// construction, and afterwards refreshed only when a non-null document is assigned.
        /// </summary>
        private string _specification;

        /// <summary>
        /// Occurs when this device is renamed.
        /// </summary>
        public event Action<DesignedDeviceApplication, string> Renamed;

        /// <summary>
        /// Occurs when the SID specification of this device changes.
        /// </summary>
        public event Action SpecificationChanged;

        /// <summary>
        /// Builds an application with no full document, so VisibleParameters stays empty and the
        /// lookups return null until SidDocument is set.
        /// </summary>
        public DesignedDeviceApplication(DeviceName name, SidDescription sidDescription)
        {
            _name = name;
            _name.Renamed += NotifyRenamed;

            _sidDescription = sidDescription;
            _specification = sidDescription.SidSpecification;
        }

        /// <summary>
        /// Derives the description from the document's Specification and ApplicationDescription, so
        /// description and document agree from the start.
        /// </summary>
        public DesignedDeviceApplication(DeviceName name, ISidDocument sidDocument)
        {
            _name = name;
            _name.Renamed += NotifyRenamed;
            _sidDocument = sidDocument;
            _specification = sidDocument.Specification;
            _sidDescription = new SidDescription(sidDocument.Specification, sidDocument.ApplicationDescription);
        }

        /// <summary>
        /// Makes a copy of this device that may share references to objects with this instance.
        /// </summary>
        public DesignedDeviceApplication ShallowCopy()
        {
            // The copy reuses the same DeviceName instance and subscribes to it as well, so one
            // rename raises Renamed on both objects. When a document is present, the copy rebuilds
            // its description from that document, so a description set earlier through the
            // SidDescription setter is not carried over.
            if (_sidDocument == null)
            {
                return new DesignedDeviceApplication(_name, _sidDescription);
            }
            else
            {
                return new DesignedDeviceApplication(_name, _sidDocument);
            }
        }

        /// <summary>
        /// Only the name and the description are written. The document, the cached specification
        /// and the event handlers are not, so a deserialized object has no SidDocument.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
            info.AddValue("_sidDescription", _sidDescription);
        }

        /// <summary>
        /// Restores the name and the description, recomputes the cached specification from the
        /// description, and subscribes to the name as the other constructors do.
        /// </summary>
        public DesignedDeviceApplication(SerializationInfo info, StreamingContext context)
        {
            // The _name entry may hold either a DeviceName or a plain string. The string form is
            // wrapped in a new DeviceName.
            if (info.CanGetValue("_name", typeof(DeviceName)))
            {
                _name = (DeviceName)info.GetValue("_name", typeof(DeviceName));
            }
            else
            {
                var nameString = info.GetString("_name");
                _name = new DeviceName(nameString);
            }
            _sidDescription = (SidDescription)info.GetValue("_sidDescription", typeof(SidDescription));
            _specification = _sidDescription.SidSpecification;

            _name.Renamed += NotifyRenamed;
        }

        /// <summary>
        /// Replaces this device app's name instance with one from a list if they are equivalent.
        /// If no matching name exists in the list, the name will be added to the list.
        /// </summary>
        /// <param name="deviceNames">The list of unique device names.</param>
        public void FixDeviceName(DeviceNamesList deviceNames)
        {
            // Scans for a name that Matches this one. The first match wins and the search stops
            // there.
            foreach (var deviceName in deviceNames)
            {
                if (deviceName.Matches(_name))
                {
                    // The handler is detached before the swap; otherwise the discarded name would
                    // still raise this object's Renamed.
                    _name.Renamed -= NotifyRenamed;
                    _name = deviceName;
                    _name.Renamed += NotifyRenamed;
                    return;
                }
            }
            // When no equivalent is found, this object's own instance joins the list, so later
            // callers of FixDeviceName adopt it.
            deviceNames.Add(_name);
        }

        /// <summary>
        /// Clean up event handlers.
        /// </summary>
        public void Dispose()
        {
            // Detaching matters because the name can be shared. The name's handler list would
            // otherwise keep this object reachable and keep forwarding renames to it after
            // disposal.
            _name.Renamed -= NotifyRenamed;
        }

        /// <summary>
        /// Gets the name of this device.
        /// </summary>
        public DeviceName Name => _name;

        /// <summary>
        /// Gets or sets the document containing the full description of this device's SID file, including parameters.
        /// </summary>
        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                // Assigning the same reference, or null over null, returns without raising any
                // events.
                if ((_sidDocument == value) || (_sidDocument == null && value == null)) return;

                _sidDocument = value;
                // Assigning null leaves the last description and specification in place, yet the
                // change notifications below still fire.
                if (_sidDocument != null)
                {
                    _sidDescription = new SidDescription(_sidDocument.Specification, _sidDocument.ApplicationDescription);
                    _specification = _sidDocument.Specification;
                }
                // Specification is announced here because this setter is the only place after
                // construction where it is refreshed.
                NotifyPropertyChanged("SidDocument");
                NotifyPropertyChanged("Specification");

                // Raised after the PropertyChanged notifications, so listeners of either kind
                // already see the new document stored.
                SpecificationChanged?.Invoke();
            }
        }

        /// <summary>
        /// Backed by the cache rather than by _sidDescription, so it does not follow the
        /// SidDescription setter.
        /// </summary>
        public string Specification => _specification;

        public SidDescription SidDescription
        {
            get { return _sidDescription; }
            set
            {
                // Leaves _specification and _sidDocument unchanged, and raises a change only for
                // SidDescription.
                _sidDescription = value;
                NotifyPropertyChanged("SidDescription");
            }
        }

        /// <summary>
        /// Gets all the parameters that should be shown to the user.
        /// </summary>
        public IEnumerable<IParameterDescriptor> VisibleParameters
        {
            get
            {
                // Without a document there is nothing to list, so an empty array is returned.
                if (_sidDocument == null)
                {
                    return new IParameterDescriptor[] {};
                }
                else
                {
                    // Concatenates the eight categories in a fixed order. Arrays owned by a lookup
                    // table (its output array and its index arrays) are excluded here, so they
                    // appear only through their table. The exclusion reruns
                    // LookupTableArrayDescriptors for each array descriptor it tests.
                    return GetVisibleParameters(_sidDocument.ParameterDescriptors)
                        .Concat(GetVisibleParameters(_sidDocument.LookupTableDescriptors))
                        .Concat(GetVisibleParameters(_sidDocument.ArrayDescriptors,
                            parameterDescriptor => LookupTableArrayDescriptors().Contains(parameterDescriptor)))
                        .Concat(GetVisibleParameters(_sidDocument.BitVectorEventDescriptors))
                        .Concat(GetVisibleParameters(_sidDocument.EventStatusDescriptors))
                        .Concat(GetVisibleParameters(_sidDocument.FunctionDescriptors))
                        .Concat(GetVisibleParameters(_sidDocument.LogicManagerDescriptors))
                        .Concat(GetVisibleParameters(_sidDocument.StructureParameterDescriptors));
                }
            }
        }

        /// <summary>
        /// Gets the lookup table descriptor arrays for the device instance represented by this DesignedDeviceApplication.
        /// </summary>
        private IEnumerable<IParameterDescriptor> LookupTableArrayDescriptors()
        {
            // Expects every value to be a LookupTableDescriptor and every index array to be a
            // ParameterDescriptor. The casts throw InvalidCastException otherwise.
            foreach (DictionaryEntry entry in _sidDocument.LookupTableDescriptors)
            {
                yield return ((LookupTableDescriptor)entry.Value).OutputArrayDescriptor;
                foreach (ParameterDescriptor descriptor in ((LookupTableDescriptor)entry.Value).IndexArrayDescriptors)
                {
                    yield return descriptor;
                }
            }
        }

        /// <summary>
        /// Gets the visible parameters in a given dictionary.
        /// </summary>
        /// <param name="partialParameterList">A dictionary containing parameter descriptors</param>
        /// <param name="exclude">Function returning true if a parameter should be excluded.</param>
        /// <returns>Enumerable of visible parameters.</returns>
        private IEnumerable<IParameterDescriptor> GetVisibleParameters(
            IDictionary partialParameterList,
            Func<IParameterDescriptor, bool> exclude = null)
        {
            // OfType skips values that are not IParameterDescriptor, including null entries. The
            // filtering is deferred, so IsHidden is read only when the result is enumerated.
            return
                partialParameterList.Values.OfType<IParameterDescriptor>()
                    .Where(
                        descriptor => !descriptor.IsHidden && (exclude == null || !exclude(descriptor)));
        }

        /// <summary>
        /// Checks if a ToolParameterName composed of this DesignedDeviceApplication's device name and the parameter name of
        /// a parameter that exists in this DesignedDeviceApplication's SID.
        /// </summary>
        public bool ContainsDescriptor(ToolParameterName toolParameterName)
        {
            // All four guards must pass. The null ParameterName check keeps a null key out of the
            // dictionary lookups below.
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                toolParameterName.ParameterName == null ||
               _sidDocument == null)
            {
                return false;
            }
            // Stops at the first collection that holds the name. The structure collection is
            // queried through ContainsKey, as a keyed dictionary, rather than through Contains.
            return _sidDocument.ParameterDescriptors.Contains(toolParameterName.ParameterName) ||
                   _sidDocument.LookupTableDescriptors.Contains(toolParameterName.ParameterName) ||
                   _sidDocument.ArrayDescriptors.Contains(toolParameterName.ParameterName) ||
                   _sidDocument.BitVectorEventDescriptors.Contains(toolParameterName.ParameterName) ||
                   _sidDocument.EventStatusDescriptors.Contains(toolParameterName.ParameterName) ||
                   _sidDocument.FunctionDescriptors.Contains(toolParameterName.ParameterName) ||
                   _sidDocument.LogicManagerDescriptors.Contains(toolParameterName.ParameterName) ||
                   _sidDocument.StructureParameterDescriptors.ContainsKey(toolParameterName.ParameterName);
        }

        public override string ToString()
        {
            // For a name "A" and specification "S" this gives "A (S)". Without a cached
            // specification it gives "A (No SID)", and a null Name leaves the part before the
            // bracket empty.
            return (Name?.ToString()) + " (" + (_specification ?? "No SID") + ")";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Handler for the name's Renamed event. It forwards the old name string and supplies this
        /// object as the sender.
        /// </summary>
        private void NotifyRenamed(string oldName)
        {
            Renamed?.Invoke(this, oldName);
        }

        /// <summary>
        /// Collections are searched in a fixed order, and the first collection holding the name
        /// wins if it appears in more than one. Unlike ContainsDescriptor, this does not check for
        /// a null parameter name.
        /// </summary>
        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null)
            {
                return null;
            }

            // Every category except the structure dictionary stores untyped values, so each hit is
            // cast to IParameterDescriptor. A stored value of another type makes the cast throw.
            if (_sidDocument.ParameterDescriptors.Contains(toolParameterName.ParameterName))
            {
                return (IParameterDescriptor)_sidDocument.ParameterDescriptors[toolParameterName.ParameterName];
            }
            if (_sidDocument.LookupTableDescriptors.Contains(toolParameterName.ParameterName))
            {
                return (IParameterDescriptor)_sidDocument.LookupTableDescriptors[toolParameterName.ParameterName];
            }
            if (_sidDocument.ArrayDescriptors.Contains(toolParameterName.ParameterName))
            {
                return (IParameterDescriptor)_sidDocument.ArrayDescriptors[toolParameterName.ParameterName];
            }
            if (_sidDocument.BitVectorEventDescriptors.Contains(toolParameterName.ParameterName))
            {
                return (IParameterDescriptor)_sidDocument.BitVectorEventDescriptors[toolParameterName.ParameterName];
            }
            if (_sidDocument.EventStatusDescriptors.Contains(toolParameterName.ParameterName))
            {
                return (IParameterDescriptor)_sidDocument.EventStatusDescriptors[toolParameterName.ParameterName];
            }
            if (_sidDocument.FunctionDescriptors.Contains(toolParameterName.ParameterName))
            {
                return (IParameterDescriptor)_sidDocument.FunctionDescriptors[toolParameterName.ParameterName];
            }
            if (_sidDocument.LogicManagerDescriptors.Contains(toolParameterName.ParameterName))
            {
                return (IParameterDescriptor)_sidDocument.LogicManagerDescriptors[toolParameterName.ParameterName];
            }
            if(_sidDocument.StructureParameterDescriptors.ContainsKey(toolParameterName.ParameterName))
            {
                return _sidDocument.StructureParameterDescriptors[toolParameterName.ParameterName];
            }
            return null;
        }

        /// <summary>
        /// The typed lookups below also return null when no document is present. They return null for a
        /// parameter that exists only in another category.
        /// </summary>
        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            // Returns a value only when the name is in ParameterDescriptors. The explicit cast
            // throws if the stored value is not a ParameterDescriptor.
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null ||
                !_sidDocument.ParameterDescriptors.Contains(toolParameterName.ParameterName))
            {
                return null;
            }
            return (ParameterDescriptor)_sidDocument.ParameterDescriptors[toolParameterName.ParameterName];
        }

        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null ||
                !_sidDocument.LookupTableDescriptors.Contains(toolParameterName.ParameterName))
            {
                return null;
            }
            return (LookupTableDescriptor)_sidDocument.LookupTableDescriptors[toolParameterName.ParameterName];
        }

        /// <summary>
        /// Array descriptors are returned as ParameterDescriptor, the same type used for plain
        /// parameters.
        /// </summary>
        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null ||
                !_sidDocument.ArrayDescriptors.Contains(toolParameterName.ParameterName))
            {
                return null;
            }
            return (ParameterDescriptor)_sidDocument.ArrayDescriptors[toolParameterName.ParameterName];
        }

        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null ||
                !_sidDocument.EventStatusDescriptors.Contains(toolParameterName.ParameterName))
            {
                return null;
            }
            return (EventStatusDescriptor)_sidDocument.EventStatusDescriptors[toolParameterName.ParameterName];
        }

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null ||
                !_sidDocument.FunctionDescriptors.Contains(toolParameterName.ParameterName))
            {
                return null;
            }
            return (IFunctionDescriptor)_sidDocument.FunctionDescriptors[toolParameterName.ParameterName];
        }

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null ||
                !_sidDocument.LogicManagerDescriptors.Contains(toolParameterName.ParameterName))
            {
                return null;
            }
            return (LogicManagerDescriptor)_sidDocument.LogicManagerDescriptors[toolParameterName.ParameterName];
        }

        /// <summary>
        /// Uses ContainsKey and the typed indexer, so no cast is needed, unlike the other
        /// categories.
        /// </summary>
        public StructureParameterDescriptor StructureParameterDescriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null ||
                !_name.Equals(toolParameterName.DeviceName) ||
                _sidDocument == null ||
                !_sidDocument.StructureParameterDescriptors.ContainsKey(toolParameterName.ParameterName))
            {
                return null;
            }
            return _sidDocument.StructureParameterDescriptors[toolParameterName.ParameterName];
        }
    }
}
