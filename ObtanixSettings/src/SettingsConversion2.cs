/*
 * Lets a conversion library drive a settings conversion by handing it this object as the accessor
 * for both the source settings and the target document. RunConversion calls the library's Convert
 * synchronously, and during that call the library calls back into the Source*, Target* and
 * AddTarget* methods. Source methods wrap parameters taken from the original settings, and Target
 * methods wrap target settings found through their target descriptor. AddTarget* methods check the
 * descriptor kind and the number of values, add the setting to TargetSettings, and then write the
 * values through the matching target wrapper. The library reference is the only state this class
 * adds, and Dispose clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Implementation of ISettingsAccess. Backs operations on Script Engine objects such as SourceBasicSetting(name) and TargetLogicManager(name).
    /// </summary>
    public class SettingsConversion2 : SettingsConversion, ISettingsAccess2
    {
        ISettingsConversionLibrary2 _conversionLibrary;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SettingsConversion2(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, string settingsConversionDirectory, ISynchronizeInvoke synchronizer, ISettingsConversionLibrary2 conversionLibrary)
            : base( targetSidDocument, originalSettings, settingsEditor, settingsConversionDirectory, synchronizer )
        {
            _conversionLibrary = conversionLibrary;
        }

        #region public interface
        /// <summary>
        /// Destroys the object. Once destroyed, you can no longer call Convert, but you can continue getting results from ConvertedSettings.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _conversionLibrary = null;
        }

        /// <summary>
        /// True if the settings conversion library implements the conversion.
        /// </summary>
        public override bool CanConvert
        {
            // The && chain short-circuits, so after Dispose has nulled the library this returns
            // false without touching Specification. Otherwise the library's specification must
            // equal the target document's, and the library must accept the source specification.
            get { return _conversionLibrary != null && _conversionLibrary.Specification.Equals(TargetSidDocument.Specification) && _conversionLibrary.CanConvertFrom(SourceSettings.SidSpecification); }
        }

        #endregion

        #region private functions

        #region from base
        protected override void RunConversion()
        {
            try
            {
                // Any exception raised here, including those the AddTarget* methods below throw
                // while the library calls them, goes to SignalConversionFailed.
                // SignalConversionFinished is reached only when Convert returns normally.
                _conversionLibrary.Convert(SourceSettings.SidSpecification, this, UserMessages);
                SignalConversionFinished();
            }
            catch (Exception ex)
            {
                SignalConversionFailed(ex);
            }
        }
        #endregion

        #region ISettingsAccess2 methods
        public IBasicSetting1 SourceBasicSetting(string name)
        {
            // The as cast yields null when the named setting exists but is not a basic parameter,
            // and that null is passed into the wrapper.
            return new SourceBasicSetting1(GetOriginalSetting(name) as IBasicParameter);
        }

        public IBasicSetting1 TargetBasicSetting(string name)
        {
            return new TargetBasicSetting1(GetTargetSetting(GetTargetDescriptor(name), false) as IBasicParameter);
        }


        public void AddTargetBasicSetting(string name, IConvertible value)
        {
            IParameterDescriptor descriptor = this.GetTargetDescriptor(name);
            if (!(descriptor is ParameterDescriptor))
            {
                throw new Exception(string.Format("ISettingsAccess.AddTargetBasicSetting: {0} is not a basic setting", descriptor.Name));
            }

            IBasicParameter basicParameter = (IBasicParameter)this.TargetSettings.AddSetting((ParameterDescriptor)descriptor);
            TargetBasicSetting1 targetBasicSetting = new TargetBasicSetting1(basicParameter);
            targetBasicSetting.Value = value;
        }

        public IArraySetting1 SourceArraySetting(string name)
        {
            return new SourceArraySetting(GetOriginalSetting(name) as IArrayParameter);
        }

        public IArraySetting1 TargetArraySetting(string name)
        {
            return new TargetArraySetting1(GetTargetSetting(GetTargetDescriptor(name), false) as IArrayParameter);
        }

        public void AddTargetArraySetting(string name, IEnumerable<IConvertible> values)
        {
            IParameterDescriptor descriptor = this.GetTargetDescriptor(name);
            // The || short-circuits, so the cast to ParameterDescriptor runs only once the type
            // test has passed. The data type must also implement IArrayDescriptor.
            if (!(descriptor is ParameterDescriptor) || !(((ParameterDescriptor)descriptor).DataTypeDescriptor is IArrayDescriptor))
            {
                throw new Exception(string.Format("ISettingsAccess.AddTargetArraySetting: {0} is not an array", descriptor.Name));
            }

            IArrayParameter arrayParameter = (IArrayParameter)this.TargetSettings.AddSetting((ParameterDescriptor)descriptor);
            // No System.Linq import is present, so this Count() binds to
            // EnumerableExtensions.Count below. The check runs after AddSetting, so a mismatch
            // throws with the setting already added. For example, Size 4 with three values throws.
            if (values.Count() != arrayParameter.Size)
            {
                throw new Exception(string.Format("ISettingsAccess.AddTargetArraySetting: The values length for {0} is incorrect", descriptor.Name));
            }

            TargetArraySetting1 targetArraySetting = new TargetArraySetting1(arrayParameter);
            // SetValue turns each value into text and writes the whole array starting at element
            // 0.
            targetArraySetting.SetValue(values);
        }

        public IStructureSetting1 SourceStructureSetting(string name)
        {
            IParameter setting = GetOriginalSetting(name);

            // Dispatch is on the concrete parameter type. A setting of any other kind, or a null
            // from the lookup, returns null rather than throwing.
            if( setting is StructureParameter)
            {
                return new SourceStructureSetting1( setting as StructureParameter, SourceSettings );
            }
            else if( setting is LogicManagerParameter)
            {
                return new SourceLogicManagerSetting1( setting as LogicManagerParameter );
            }
            else
            {
                return null;
            }
        }

        public IStructureSetting1 TargetStructureSetting(string name)
        {
            // Unlike the basic, array and lookup-table getters, this passes true as the second
            // argument.
            IParameter setting = GetTargetSetting(GetTargetDescriptor(name), true);

            if( setting is StructureParameter)
            {
                return new TargetStructureSetting1( setting as StructureParameter, TargetSettings );
            }
            else if( setting is LogicManagerParameter)
            {
                return new TargetLogicManagerSetting1( setting as LogicManagerParameter );
            }
            else
            {
                return null;
            }
        }

        public void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues)
        {
            IParameterDescriptor descriptor = this.GetTargetDescriptor(name);
            if (!(descriptor is StructureParameterDescriptor) && !(descriptor is LogicManagerDescriptor))
            {
                throw new Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: {0} is neither a structure nor a logic manager ", descriptor.Name));
            }

            if (descriptor is StructureParameterDescriptor)
            {
                StructureParameterDescriptor parameterDescriptor = (StructureParameterDescriptor)descriptor;
                // The dictionary must hold exactly one entry per field of the structure's data
                // type. For example, a three-field structure needs three entries. Each key is
                // resolved by name through Field further down.
                if (fieldValues.Count != parameterDescriptor.DataType.Fields.Count)
                {
                    throw new Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: The fieldValues length for {0} is incorrect", descriptor.Name));
                }

                // The structure is added before its fields so that the field writes below have a
                // target StructureParameter to go into.
                IParameter targetSetting = this.TargetSettings.AddSetting(parameterDescriptor);

                // The write of the structure doesn't write derived parameters, we need to write their bases:
                foreach (ParameterDescriptor fieldParameterDescriptor in parameterDescriptor.FieldParameterDescriptors)
                {
                    // AddBase acts only when the field's data type is a bit-field descriptor.
                    // Other derived fields add nothing beyond the field itself.
                    if (fieldParameterDescriptor.IsDerived)
                    {
                        AddBase(fieldParameterDescriptor);
                    }
                    // BitLookup Support Parameters also need to be written:
                    this.TargetSettings.AddSetting(fieldParameterDescriptor);
                }

                // A fresh wrapper is built for each entry, but every wrapper points at the same
                // targetSetting, so all writes land in one structure.
                foreach (KeyValuePair<string,IConvertible> targetField in fieldValues)
                {
                    TargetStructureSetting1 targetStructureSetting = new TargetStructureSetting1((StructureParameter)targetSetting, this.TargetSettings);
                    ISetting valueSetting = targetStructureSetting.Field(targetField.Key);
                    valueSetting.Value = targetField.Value;
                }
            }
            else if (descriptor is LogicManagerDescriptor)
            {
                LogicManagerDescriptor parameterDescriptor = (LogicManagerDescriptor)descriptor;
                LogicManagerParameter targetSetting = (LogicManagerParameter)this.TargetSettings.AddSetting(parameterDescriptor);
                // A logic manager needs exactly ten entries here, whatever its descriptor holds.
                // The check runs after AddSetting, so a wrong count throws once the logic manager
                // has already been added.
                if (fieldValues.Count != 10)
                {
                    throw new Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: The fieldValues length for {0} is incorrect", descriptor.Name));
                }

                foreach (KeyValuePair<string, IConvertible> targetField in fieldValues)
                {
                    TargetLogicManagerSetting1 targetLogicManagerSetting = new TargetLogicManagerSetting1(targetSetting);
                    ISetting valueSetting = targetLogicManagerSetting.Field(targetField.Key);
                    valueSetting.Value = targetField.Value;
                }
            }
        }

        public ILookupTableSetting1 SourceLookupTableSetting(string name)
        {
            return new SourceLookupTableSetting1(this.GetOriginalSetting(name) as LookupTableParameter);
        }

        public ILookupTableSetting1 TargetLookupTableSetting(string name)
        {
            return new TargetLookupTableSetting1(this.GetTargetSetting(this.GetTargetDescriptor(name), false) as LookupTableParameter);
        }

        public void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues)
        {
            IParameterDescriptor descriptor = this.GetTargetDescriptor(name);
            if (!(descriptor is LookupTableDescriptor))
            {
                throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: {0} is not a lookup table", descriptor.Name));
            }

            LookupTableDescriptor lookupTableDescriptor = (LookupTableDescriptor)descriptor;
            // Steps run in order: add the table, check and write the output array, then check and
            // write the index arrays. A failure at a later step leaves the earlier writes in
            // place.
            LookupTableParameter lookupTable = (LookupTableParameter)this.TargetSettings.AddSetting(lookupTableDescriptor);
            TargetLookupTableSetting1 targetLookupTableSetting = new TargetLookupTableSetting1(lookupTable);

            if (outputArrayValues.Count() != lookupTable.OutputArray.Size)
            {
                throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: The output array value length for {0} is incorrect", lookupTable.OutputArray.Name));
            }

            ((TargetArraySetting1)(targetLookupTableSetting.OutputArray())).SetValue(outputArrayValues);

            // This compares the number of index arrays, not their lengths. Each length is checked
            // inside the loop.
            if (indexArrayValues.Count != lookupTableDescriptor.IndexCount)
            {
                throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: The index array value length for {0} is incorrect", descriptor.Name));
            }

            // Index arrays are matched by key for both the size check and the write; an unknown
            // key is rejected by IndexArray.
            foreach (KeyValuePair<string, IEnumerable<IConvertible>> keyValue in indexArrayValues)
            {
                // The cast to TargetArraySetting1 gives access to its internal Size and SetValue.
                TargetArraySetting1 targetArraySetting1 = (TargetArraySetting1)targetLookupTableSetting.IndexArray(keyValue.Key);
                if (keyValue.Value.Count() != targetArraySetting1.Size)
                {
                    throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: The index array value length for {0} is incorrect", keyValue.Key));
                }

                targetArraySetting1.SetValue(keyValue.Value);
            }
        }

        public string SourceNotes
        {
            get { return SourceSettings.Notes; }
        }

        public void SetTargetNotes(string notes)
        {
            TargetSettings.Notes = notes;
        }

        public ICollection<string> SourceSettingNames
        {
            get
            {
                return SourceSettings.GetParameterNames();
            }
        }
        #endregion

        /// <summary>
        /// Makes sure the base parameter of a bit-field is present in the target settings. The base
        /// name from the bit-field descriptor is resolved through GetTargetDescriptor. It is added
        /// only when it resolves to a concrete ParameterDescriptor and is skipped without error
        /// otherwise.
        /// </summary>
        private void AddBase(ParameterDescriptor parameterDescriptor)
        {
            if (parameterDescriptor.DataTypeDescriptor is IBitFieldDataTypeDescriptor)
            {
                var baseParameterName = ((IBitFieldDataTypeDescriptor)parameterDescriptor.DataTypeDescriptor).BaseParameterName;
                IParameterDescriptor baseParameterDescriptor = this.GetTargetDescriptor(baseParameterName.ToString());
                if (baseParameterDescriptor is ParameterDescriptor)
                {
                    this.TargetSettings.AddSetting((ParameterDescriptor)baseParameterDescriptor);
                }
            }
        }
        #endregion
    }

    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Walks the whole sequence once and counts its items, so an empty sequence gives 0. A
        /// lazily built sequence is enumerated again when SetValue later reads it.
        /// </summary>
        public static int Count(this IEnumerable source)
        {
            int count = 0;
            foreach (object o in source)
            {
                count++;
            }

            return count;
        }
    }
}
