/*
 * Keeps parameter values apart from any device, in three dictionaries keyed by parameter name:
 * basic parameters, arrays and lookup tables. AddSetting builds a parameter through
 * ParameterBuilder with this store as its document, stamps its update time and files it by kind; a
 * name already present returns the stored parameter untouched. The three Get...Values methods read
 * those maps back, one result per requested name in request order, with caller-supplied error
 * messages taking precedence over stored data. Lookups by tool parameter name search the maps for
 * descriptors, and the members about locking, saving and session matching return fixed answers.
 */
namespace Obtanix.Automation {
    using System;
    using System.Collections.Generic;
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Settings;
    using SidDescriptors = Obtanix.Sid.Descriptors;

    /// <summary>
    /// This class can be used to store device setting parameters.
    /// These parameter could allso be used for online tunning of devices.
    /// </summary>
    internal class ValueStore : ISettingsFile, ISearchableParameterDocument, IParameterDocument, IDisposable {
        /// <summary>
        /// Gets the value of each named parameter.
        /// </summary>
        /// <param name="parameterNames">Fully qualified names of the requested parameters.</param>
        /// <param name="errorMsgs">Special cases, where the parameter value cant be read.</param>
        /// <returns>A value holder with data and associeted timestamp.</returns>
        internal ICollection<Value> GetValues(string[] parameterNames, IDictionary<string, string> errorMsgs) {

            List<Value> output = new List<Value>();
            // One Value per entry, in input order; a name listed twice yields two entries, and a
            // null errorMsgs throws NullReferenceException at the first ContainsKey.
            foreach (string name in parameterNames) {
                Value val = null;
                // Names are wrapped in ParameterName so they match the dictionary keys, which are
                // the names of the created parameters.
                SidDescriptors.ParameterName paramName = new SidDescriptors.ParameterName(name);
                IBasicParameter param = null;

                if (_basicParameters.ContainsKey(paramName))
                    param = _basicParameters[paramName];

                // A caller-supplied message wins even when the store holds a value for that name;
                // the result then carries no data and the current time.
                if (errorMsgs.ContainsKey(name)) {
                    val = new Value(DateTime.Now, errorMsgs[name], null);
                }else if (param == null || !param.IsValued) {
                    val = new Value(DateTime.Now, "Value for " + name + " not available.", null);
                }else {
                    // The text value is converted to a primitive through the descriptor's data
                    // type; the cast throws InvalidCastException when that type is not a basic
                    // one.
                    IConvertible data = ((IBasicDataTypeDescriptor)param.Descriptor.DataTypeDescriptor).ConvertToPrimitive(param.TextValue);
                    // Unlike the failure branches, the stamp is the parameter's own
                    // ValueUpdatedTime rather than the time of the call.
                    val = new Value(param.ValueUpdatedTime, String.Empty, data);
                }
                output.Add(val);
            }
            // Returned as an array, so adding or removing entries through the ICollection
            // interface throws NotSupportedException.
            return output.ToArray();
        }

        /// <summary>
        /// Gets the value of each named parameter.
        /// </summary>
        /// <param name="parameterNames">Fully qualified names of the requested parameters.</param>
        /// <param name="errorMsgs">Special cases, where the parameter value cant be read.</param>
        /// <returns>A value holder with data and associeted timestamp.</returns>
        internal ICollection<ArrayValue> GetArrayValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {

            List<ArrayValue> output = new List<ArrayValue>();
            foreach (string name in parameterNames)
            {
                ArrayValue val = null;
                SidDescriptors.ParameterName paramName = new SidDescriptors.ParameterName(name);
                IArrayParameter param = null;

                // Only the array map is searched, so a name stored as a basic parameter or a table
                // reports "not available" here.
                if (_arrayParameters.ContainsKey(paramName))
                    param = _arrayParameters[paramName];

                // Same precedence as GetValues: the caller's message first, then a missing or
                // unvalued parameter, then conversion.
                if (errorMsgs.ContainsKey(name))
                {
                    val = new ArrayValue(DateTime.Now, errorMsgs[name], null);
                }
                else if (param == null || !param.IsValued)
                {
                    val = new ArrayValue(DateTime.Now, "Value for " + name + " not available.", null);
                }
                else
                {
                    // The compound data type converts the whole text value into an array of
                    // primitives; a descriptor of another kind throws InvalidCastException.
                    IConvertible[] data = ((ICompoundDataTypeDescriptor)param.Descriptor.DataTypeDescriptor).ConvertToPrimitive(param.TextValue);
                    val = new ArrayValue(param.ValueUpdatedTime, String.Empty, data);
                }
                output.Add(val);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Gets the value of each named parameter.
        /// </summary>
        /// <param name="parameterNames">Fully qualified names of the requested parameters.</param>
        /// <param name="errorMsgs">Special cases, where the parameter value cant be read.</param>
        /// <returns>A value holder with data and associeted timestamp.</returns>
        internal ICollection<LookupTableValue> GetLookupTableValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {

            List<LookupTableValue> output = new List<LookupTableValue>();
            foreach (string name in parameterNames)
            {
                LookupTableValue val = null;
                SidDescriptors.ParameterName paramName = new SidDescriptors.ParameterName(name);
                LookupTableParameter param = null;

                if (_lookupTableParameters.ContainsKey(paramName))
                    param = _lookupTableParameters[paramName];

                if (errorMsgs.ContainsKey(name))
                {
                    val = new LookupTableValue(DateTime.Now, errorMsgs[name], null, null);
                }
                else if (param == null || !param.IsValued)
                {
                    val = new LookupTableValue(DateTime.Now, "Value for " + name + " not available.", null, null);
                }
                else
                {
                    IConvertible[][] indeces = new IConvertible[param.IndexArrays.Length][];
                    IConvertible[] outputs = new IConvertible[param.OutputArray.Size];

                    int i = 0;
                    // Descriptors and stored index arrays are walked in step by i, so the
                    // descriptor's index list must match IndexArrays in count and order; a longer
                    // descriptor list runs past the arrays and throws IndexOutOfRangeException.
                    foreach (ParameterDescriptor pd in param.Descriptor.IndexArrayDescriptors)
                    {
                        indeces[i] = ((ICompoundDataTypeDescriptor)pd.DataTypeDescriptor).ConvertToPrimitive(param.IndexArrays[i].TextValue);
                        i++;
                    }
                    // Outputs are converted with the output array descriptor's compound type, the
                    // same way as each index array.
                    outputs = ((ICompoundDataTypeDescriptor)param.Descriptor.OutputArrayDescriptor.DataTypeDescriptor).ConvertToPrimitive(param.OutputArray.TextValue);

                    // The stamp here is the time of the call, not a stored update time as in
                    // GetValues.
                    val = new LookupTableValue(DateTime.Now, String.Empty, indeces, outputs);
                }
                output.Add(val);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Each kind has its own map, so a name is unique only within its map: descriptor-based
        /// AddSetting checks the basic and array maps, while table AddSetting checks only the table
        /// map.
        /// </summary>
        private Dictionary<SidDescriptors.ParameterName, IBasicParameter> _basicParameters = new Dictionary<SidDescriptors.ParameterName, IBasicParameter>();
        private Dictionary<SidDescriptors.ParameterName, IArrayParameter> _arrayParameters = new Dictionary<SidDescriptors.ParameterName, IArrayParameter>();
        private Dictionary<SidDescriptors.ParameterName, LookupTableParameter> _lookupTableParameters = new Dictionary<SidDescriptors.ParameterName, LookupTableParameter>();

        #region ISettingsFile Members
        /// <summary>
        /// One scheduler per store, created with it and handed out unchanged by the
        /// ParameterWriteScheduler property.
        /// </summary>
        private ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor) {
            throw new NotImplementedException();
        }
        public IParameter AddSetting(ParameterDescriptor descriptor) {
            return AddSetting(descriptor, null);
        }
        public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value) {
            IParameter parameter;

            // An existing name returns the stored parameter as it is; the value argument is then
            // ignored and the update time is left unchanged.
            if (_basicParameters.ContainsKey(descriptor.Name)) { // Check if descriptor name is unique.
                parameter = _basicParameters[descriptor.Name];
            }else if (_arrayParameters.ContainsKey(descriptor.Name)) { // Check if descriptor name is unique.
                parameter = _arrayParameters[descriptor.Name];
            } else {
                // The builder always receives a setting descriptor: a non-setting descriptor is
                // first converted through ToSettingDescriptor.
                ParameterDescriptor paramDesc = descriptor.IsSetting ? descriptor : descriptor.ToSettingDescriptor;
                // This store is passed as the parameter's document; a null result from the builder
                // is returned without storing anything.
                parameter = ParameterBuilder.CreateSettingParameter(paramDesc, this, value);
                if (parameter != null) {
                    ((IUpdateValue)parameter).ValueUpdatedTime = DateTime.Now;
                    // A parameter that is neither basic nor array is returned to the caller but
                    // kept in no map, so a later call with the same name builds a new one.
                    if (parameter is IBasicParameter) {
                        _basicParameters.Add(parameter.Name, (IBasicParameter)parameter);
                    }else if (parameter is IArrayParameter) {
                        _arrayParameters.Add(parameter.Name, (IArrayParameter)parameter);
                    }
                }
            }
            return parameter;
        }
        public IParameter AddSetting(LookupTableDescriptor descriptor) {
            return AddSetting(descriptor, null, null);
        }

        public IParameter AddSetting(LookupTableDescriptor tableDescriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            LookupTableParameter parameter;

            // Tables are checked for duplicates only against the table map.
            if (_lookupTableParameters.ContainsKey(tableDescriptor.Name))
            { // Check if descriptor name is unique.
                parameter = _lookupTableParameters[tableDescriptor.Name];
            }
            else
            {
                parameter = CreateLookupTableParameter(tableDescriptor, outputValue, indexValues);
                if (parameter != null)
                {
                    parameter.ValueUpdatedTime = DateTime.Now;
                    _lookupTableParameters.Add(parameter.Name, parameter);
                }
            }
            return parameter;
        }

        private LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor tableDescriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            // The values are used only as a pair: if either the output value or the index list is
            // null, both are dropped and the two-argument builder overload is used. For example,
            // an output value with a null index list gives the same table as
            // AddSetting(descriptor).
            if (outputValue == null || indexValues == null)
            {
                return ParameterBuilder.CreateLookupTableParameter(tableDescriptor, this);
            }
            else
            {
                return ParameterBuilder.CreateLookupTableParameter(tableDescriptor, this, outputValue, indexValues);
            }
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor) {
            throw new NotImplementedException();
        }
        public IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value) {
            throw new NotImplementedException();
        }
        public void RemoveSetting(ParameterName name) {
            throw new NotImplementedException();
        }
        public IParameter GetIParameter(ParameterName paramName) {
            throw new NotImplementedException();
        }
        public void AssociateWith(ISidDocument sidDocument) {
            throw new NotImplementedException();
        }
        public string SidSpecification {
            get { throw new NotImplementedException(); }
        }
        public ApplicationIdentifier SidIdentifier {
            get { throw new NotImplementedException(); }
        }
        public string ApplicationDescription {
            get { throw new NotImplementedException(); }
        }
        public bool StrictSpecificationCompatibility {
            get { throw new NotImplementedException(); }
        }
        public bool PartialSettingsCreationAllowed {
            get { throw new NotImplementedException(); }
        }
        public bool IsPartial {
            get { throw new NotImplementedException(); }
        }
        public string Notes {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public void Dispose() {
            throw new NotImplementedException();
        }
        public event ChangeStatusEventHandler Changed;
        public IDeviceSettings GetSettingsForRead() {
            throw new NotImplementedException();
        }
        public IDeviceSettings GetSettingsForWrite() {
            throw new NotImplementedException();
        }
        public IBasicParameter Parameter(ParameterName paramName) {
            // Throws KeyNotFoundException for a name missing from the basic map, whereas
            // GetTableParameter and GetArrayParameter return null instead.
            return _basicParameters[paramName];
        }
        public IBasicParameter Parameter(SidDescriptors.ParameterDescriptor paramDesc) {
            // Adds the parameter if it is missing, then reads it back from the basic map, so this
            // works only for descriptors that produce a basic parameter; an array descriptor ends
            // in KeyNotFoundException, and a null builder result in NullReferenceException.
            IParameter param = AddSetting(paramDesc);
            return Parameter(param.Name);
        }
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName) {
            throw new NotImplementedException();
        }
        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName) {
            throw new NotImplementedException();
        }
        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor) {
            throw new NotImplementedException();
        }
        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName) {
            throw new NotImplementedException();
        }
        public LookupTableParameter GetTableParameter(ParameterName tableName) {
            if (_lookupTableParameters.ContainsKey(tableName)) {
                return _lookupTableParameters[tableName];
            }
            return null;
        }
        public IArrayParameter GetArrayParameter(ParameterName arrayName) {
            if (_arrayParameters.ContainsKey(arrayName)) {
                return _arrayParameters[arrayName];
            }
            return null;
        }
        public bool HasChanged {
            get { throw new NotImplementedException(); }
        }
        public void Save(Action saveFinished, Action<string> saveFailed, System.ComponentModel.ISynchronizeInvoke synchronizeObject) {
            throw new NotImplementedException();
        }
        public void CancelSave() {
            throw new NotImplementedException();
        }
        public ISidDocument SidDocument {
            get { throw new NotImplementedException(); }
        }
        public ISession Session {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        #endregion
        #region IParameterDocument Members

        public IEventStatusParameter GetEventStatusParameter(ParameterName name) {
            throw new NotImplementedException();
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name) {
            throw new NotImplementedException();
        }

        StructureParameter IParameterDocument.GetStructureParameter(ParameterName name) {
            throw new NotImplementedException();
        }

        #endregion
        #region IPersistedData Members
        public DesignedDeviceApplication DesignedDeviceApplication {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool IsAssociatedWithDevice(DeviceName deviceName) {
            throw new NotImplementedException();
        }

        #endregion
        #region ISearchableParameterDocument
        public string[] SearchValue(string searchExpression, System.Text.RegularExpressions.RegexOptions options, SidDescriptors.ParameterName parameterName) {
            throw new NotImplementedException();
        }
        #endregion

        #region IParameterDocument Members

        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed) {
            throw new Exception("The method or operation is not implemented.");
        }

        public ParameterWriteScheduler ParameterWriteScheduler {
            get { return _parameterWriteScheduler; }
        }
        #endregion

        #region Members of the current DataAccess interfaces
        /// <summary>
        /// A computed setting goes over its base, which must be in the store; else null.
        /// </summary>
        public IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor) {
            ParameterName baseName = derivedDescriptor.ComputedBaseParameterName;
            // Only the basic map counts as the store here: a base held as an array or a table, or
            // a descriptor without a base name, yields null; otherwise AddSetting's usual
            // duplicate check applies to the derived name.
            return baseName != null && _basicParameters.ContainsKey(baseName) ? AddSetting(derivedDescriptor) : null;
        }
        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }
        /// <summary>
        /// These fixed answers mark the store as unable to lock inputs and outputs, save values or
        /// match any session.
        /// </summary>
        public bool SupportsLockIO { get { return false; } }
        public bool SupportsSaveValues { get { return false; } }
        public string LockIOConfirmationMessage { get { return null; } }
        public bool IsCompatibleWithSession(ISession session) { return false; }
        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO,
                           Action<string, Action> confirmLockIO, Action<string> lockIODisabled) {
            // The completion and prompt callbacks are never called; only the disabled callback
            // runs, synchronously, and a null callback is skipped.
            lockIODisabled?.Invoke("Values held apart from a device have no inputs and outputs to lock.");
        }
        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName) {
            // Search order is basic, then array, then lookup table; the first non-null descriptor
            // wins, and null means the name is in none of the maps.
            return (IParameterDescriptor)ParameterDescriptor(toolParameterName) ?? LookupTableDescriptor(toolParameterName);
        }
        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName) {
            IBasicParameter parameter;
            // Falls back to the array map when the name is not a basic parameter, so this returns
            // array descriptors too.
            return _basicParameters.TryGetValue(toolParameterName.ParameterName, out parameter) ? parameter.Descriptor : ArrayDescriptor(toolParameterName);
        }
        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName) {
            LookupTableParameter table = GetTableParameter(toolParameterName.ParameterName);
            return table == null ? null : table.Descriptor;
        }
        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName) {
            IArrayParameter array = GetArrayParameter(toolParameterName.ParameterName);
            return array == null ? null : array.Descriptor;
        }
        /// <summary>
        /// The store keeps only basic, array and lookup table parameters, so these three lookups
        /// return null.
        /// </summary>
        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName) { return null; }
        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName) { return null; }
        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName) { return null; }
        #endregion
    }
}
