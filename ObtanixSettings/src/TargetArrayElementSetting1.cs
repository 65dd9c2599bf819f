/*
 * Exposes one element of an array parameter as a writable IConvertible; reading matches the source
 * variant, and writing stores the new value at the same index.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class TargetArrayElementSetting1 : IBasicSetting1
    {
        private readonly IArrayParameter _setting;
        private readonly uint _index;

        public TargetArrayElementSetting1(IArrayParameter setting, uint index)
        {
            _setting = setting;
            _index = index;
        }

        public IConvertible Value
        {
            get
            {
                return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[_index]);
            }
            set
            {
                // The value is turned to text with ToString and parsed by the array's own data
                // type descriptor, not the element descriptor used for reading, then written as a
                // one-element slice at the index.
                _setting.WriteValues(_index,
                                     new TextValue[] { _setting.Descriptor.DataTypeDescriptor.CreateValue(value.ToString()) },
                                     null, null);
            }
        }

        private IBasicDataTypeDescriptor DataTypeDescriptor
        {
            get { return (_setting.Descriptor.DataTypeDescriptor as IArrayDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor; }
        }
    }
}
