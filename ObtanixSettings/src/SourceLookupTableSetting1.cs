/*
 * Wraps a lookup table parameter as read-only array settings: the output array, and each index
 * array looked up by name. Every call builds a new SourceArraySetting over the parameter's array.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Read-only view of a source lookup table.
    /// </summary>
    public class SourceLookupTableSetting1 : ILookupTableSetting1
    {
        private readonly LookupTableParameter _setting;

        public SourceLookupTableSetting1(LookupTableParameter setting)
        {
            _setting = setting;
        }

        public IArraySetting1 OutputArray()
        {
            return new SourceArraySetting(_setting.OutputArray);
        }

        /// <summary>
        /// An unknown name throws.
        /// </summary>
        public IArraySetting1 IndexArray(string name)
        {
            // Compares the descriptor name's text exactly and case-sensitively. If two index
            // arrays share a name, the first one wins.
            IArrayParameter indexArray = _setting.IndexArrays.FirstOrDefault(array => array.Descriptor.Name.ToString() == name);
            if (indexArray == null)
            {
                // Throws the base Exception type, so a caller cannot catch this case by a narrower
                // type.
                throw new Exception("Could not found Index array: " + name);
            }
            return new SourceArraySetting(indexArray);
        }
    }
}
