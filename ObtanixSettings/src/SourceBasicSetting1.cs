using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Read-only view of a basic source setting, converted to a primitive. Assigning Value
    /// throws.
    /// </summary>
    public class SourceBasicSetting1 : IBasicSetting1
    {
        protected readonly IBasicParameter _setting;

        public SourceBasicSetting1(IBasicParameter setting)
        {
            _setting = setting;
        }

        public virtual IConvertible Value
        {
            get { return ((IBasicDataTypeDescriptor)_setting.Descriptor.DataTypeDescriptor).ConvertToPrimitive(_setting.TextValue); }
            set { throw new InvalidOperationException("Cannot set source setting value!!!"); }
        }
    }
}
