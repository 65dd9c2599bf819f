using System;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
    /// <summary>
    /// Writable view of a basic target setting; the assigned value is taken from its text.
    /// </summary>
    public class TargetBasicSetting1 : SourceBasicSetting1
    {
        public TargetBasicSetting1(IBasicParameter setting)
            : base(setting)
        {
        }

        public override IConvertible Value
        {
            get { return base.Value; }
            set { _setting.WriteValue(_setting.Descriptor.DataTypeDescriptor.CreateValue(value.ToString()), null, null); }
        }
    }
}
