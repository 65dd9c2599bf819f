/*
 * Presents a target array parameter as a list of element settings. The indexer and enumerator
 * create per-element wrappers over the shared parameter, while the internal Size and SetValue let
 * SettingsConversion2 check a length and write every element at once.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    #region TargetArraySetting
    /// <summary>
    /// Implementation of IArraySetting1. Backs an array in a SettingsFile.
    /// </summary>
    public class TargetArraySetting1 : IArraySetting1
    {
        readonly IArrayParameter _setting;

        public TargetArraySetting1(IArrayParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 this[uint i]
        {
            get { return new TargetArrayElementSetting1(_setting, i); }
        }

        public IEnumerator<IBasicSetting1> GetEnumerator()
        {
            // Builds one element wrapper for each index from 0 to Size-1 when enumeration starts,
            // so the count is fixed at that moment.
            var settings = new List<IBasicSetting1>();
            for (uint i = 0U; i < _setting.Size; i++)
            {
                settings.Add(new TargetArrayElementSetting1(_setting, i));
            }
            return settings.GetEnumerator();
        }

        internal int Size
        {
            get { return _setting.Size; }
        }

        internal void SetValue(IEnumerable<IConvertible> values)
        {
            var vals = new List<TextValue>();

            foreach (IConvertible value in values)
            {
                vals.Add(new TextValue(value.ToString()));
            }

            // Values are written as their ToString text from element 0 onward, with no completion
            // callback.
            this._setting.WriteValues(0, vals.ToArray(), null, null);
        }
    }
    #endregion
}
