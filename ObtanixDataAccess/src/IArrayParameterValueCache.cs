/*
 * Contract for the value store behind an array parameter. It holds the whole TextValue and returns
 * single elements by index, lets pending reads and writes be aborted, and exposes HasChanges,
 * ClearChanges and a Changed event. Unlike IArrayParameter, both of its write methods require a
 * priority.
 */
using System;
using Obtanix.Sid;


namespace Obtanix.DataAccess
{
    public interface IArrayParameterValueCache : IUpdateValue
    {
        TextValue TextValue { get; set; }
        TextValue GetElementValue(uint index);
        void BeUnvalued();
        void AbortReadRequest();
        void AbortWriteRequest();
        bool IsWriting { get; }
        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        bool HasChanges { get; }
        void ClearChanges();
        event Action Changed;
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool IsMultiParameterArray { get; }
        bool IsValued { get; }
    }
}
