/*
 * Exposes one field of a logic manager parameter as a basic setting. A read indexes the current
 * LogicManagerValue by field, and a write writes the whole logic manager back.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class TargetLogicManagerFieldSetting1 : IBasicSetting1
    {
        readonly ILogicManagerParameter _setting;
        readonly uint _fieldIndex;

        public TargetLogicManagerFieldSetting1(ILogicManagerParameter setting, uint fieldIndex)
        {
            _setting = setting;
            _fieldIndex = fieldIndex;
        }

        public IConvertible Value
        {
            get
            {
                return ((DataAccess.LogicManagerValue)_setting.Value)[_fieldIndex];
            }

            set
            {
                // Builds a new value from the current one with only field _fieldIndex replaced, so
                // the other fields keep their present values.
                DataAccess.LogicManagerValue modificationValue = new DataAccess.LogicManagerValue((DataAccess.LogicManagerValue)_setting.Value, _setting.Descriptor, _fieldIndex, value);
                _setting.WriteValue( modificationValue, null, null);
            }
        }
    }
}
