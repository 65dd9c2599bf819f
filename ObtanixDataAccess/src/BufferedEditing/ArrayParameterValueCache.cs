using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess.BufferedEditing
{
    /// <summary>
    /// An editable copy of an online array, in device units like every array cache. A write of a
    /// sub-range is kept merged into the copy.
    /// </summary>
    class ArrayParameterValueCache : BufferedValueCache, IArrayParameterValueCache
    {
        private readonly IArrayParameter _onlineParameter;

        public ArrayParameterValueCache(ISession session, IArrayParameter onlineParameter, Func<TextValue> onlineValue, int readSecurityLevel, int writeSecurityLevel)
            : base(session, onlineParameter, onlineValue, readSecurityLevel, writeSecurityLevel)
        {
            _onlineParameter = onlineParameter;
        }

        public bool IsMultiParameterArray => _onlineParameter.IsMultiParameterArray;

        public TextValue GetElementValue(uint index)
        {
            return TextValue[index];
        }

        /// <summary>
        /// A sub-range is merged into the values held; without values only a whole array can be
        /// kept.
        /// </summary>
        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            TextValue[] values = IsValued ? (TextValue[])TextValue.Elements.Clone() : new TextValue[newValues.Length];
            Array.Copy(newValues, 0, values, beginIndex, newValues.Length);
            Keep(new TextValue(values), writeFinished);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }
    }
}
