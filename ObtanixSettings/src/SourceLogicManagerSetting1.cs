using System;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    /// <summary>
    /// Read-only view of a source logic manager, a field by its name: the fields are named as
    /// the properties of LogicManagerValue, in the order of its indexer.
    /// </summary>
    public class SourceLogicManagerSetting1 : IStructureSetting1
    {
        private static readonly string[] FieldNames =
        {
            "DelayOn", "DelayOff", "UnaryOperator1", "BinaryOperator1", "UnaryOperator2", "BinaryOperator2", "UnaryOperator3",
            "InputSelector1", "InputSelector2", "InputSelector3"
        };

        protected readonly LogicManagerParameter _setting;

        public SourceLogicManagerSetting1(LogicManagerParameter setting)
        {
            _setting = setting;
        }

        public virtual ISetting Field(string name)
        {
            return new SourceLogicManagerFieldSetting1(_setting, FieldIndex(name));
        }

        /// <summary>
        /// An unknown name throws.
        /// </summary>
        protected static uint FieldIndex(string name)
        {
            int index = Array.IndexOf(FieldNames, name);
            if (index < 0)
            {
                throw new Exception("A logic manager has no field " + name + ".");
            }
            return (uint)index;
        }
    }

    /// <summary>
    /// Read-only view of one field of a source logic manager. Assigning Value throws.
    /// </summary>
    public class SourceLogicManagerFieldSetting1 : IBasicSetting1
    {
        private readonly ILogicManagerParameter _setting;
        private readonly uint _fieldIndex;

        public SourceLogicManagerFieldSetting1(ILogicManagerParameter setting, uint fieldIndex)
        {
            _setting = setting;
            _fieldIndex = fieldIndex;
        }

        public IConvertible Value
        {
            get { return ((LogicManagerValue)_setting.Value)[_fieldIndex]; }
            set { throw new InvalidOperationException("Cannot set source setting value!!!"); }
        }
    }
}
