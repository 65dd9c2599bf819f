/*
 * Wraps a lookup-table parameter so conversion code can reach its output array and its index
 * arrays by name, each returned in a fresh TargetArraySetting1 wrapper around the underlying array
 * parameter.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class TargetLookupTableSetting1 : ILookupTableSetting1
    {
        private readonly LookupTableParameter _setting;

        public TargetLookupTableSetting1(LookupTableParameter setting)
        {
            _setting = setting;
        }

        public IArraySetting1 OutputArray()
        {
            return new TargetArraySetting1(_setting.OutputArray);
        }

        /// <summary>
        /// Compares each index array's descriptor name as a string and returns the first match; an
        /// unknown name throws instead of returning null.
        /// </summary>
        public IArraySetting1 IndexArray(string name)
        {
            foreach (IArrayParameter indexArray in _setting.IndexArrays)
            {
                if (indexArray.Descriptor.Name.ToString() == name)
                {
                    return new TargetArraySetting1(indexArray);
                }
            }
            throw new Exception("Could not found Index array: " + name);
        }
    }
}
