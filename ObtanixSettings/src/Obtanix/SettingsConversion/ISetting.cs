using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A value of a settings file as a conversion library sees it.
    /// </summary>
    public interface ISetting
    {
        IConvertible Value { get; set; }
    }

    public interface IBasicSetting1 : ISetting
    {
    }

    /// <summary>
    /// The elements of an array; foreach goes through them.
    /// </summary>
    public interface IArraySetting1
    {
        IBasicSetting1 this[uint i] { get; }
        IEnumerator<IBasicSetting1> GetEnumerator();
    }

    /// <summary>
    /// A structure or a logic manager, whose fields are reached by name.
    /// </summary>
    public interface IStructureSetting1
    {
        ISetting Field(string name);
    }

    public interface ILookupTableSetting1
    {
        IArraySetting1 OutputArray();
        IArraySetting1 IndexArray(string name);
    }
}
