/*
 * Exposes one element of an array parameter as a read-only IConvertible: reading converts the
 * element's text through the array's element data type, and writing throws
 * InvalidOperationException.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SourceArrayElementSetting1 : IBasicSetting1
    {
        private readonly IArrayParameter _setting;
        private readonly uint _index;

        public SourceArrayElementSetting1(IArrayParameter setting, uint index)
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
                throw new InvalidOperationException("Cannot set source setting value!!!");
            }
        }

        private IBasicDataTypeDescriptor DataTypeDescriptor
        {
            // The cast to IArrayDescriptor throws for a non-array descriptor, while an element
            // type that is not basic gives null and fails on read.
            get { return ((IArrayDescriptor)_setting.Descriptor.DataTypeDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor; }
        }
    }
}
