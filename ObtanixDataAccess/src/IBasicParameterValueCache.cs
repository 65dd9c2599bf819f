/*
 * Contract for the value store behind a basic parameter. It parallels IArrayParameterValueCache
 * but holds one value and offers Clone. ReadValueFinished takes a success flag and the value read.
 * Its first WriteValue overload has neither a priority nor a writeLock parameter.
 */
using Obtanix.Sid;
using System;

namespace Obtanix.DataAccess
{
    public interface IBasicParameterValueCache : IUpdateValue
    {
        TextValue TextValue { get; }
        void BeUnvalued();
        void AbortReadRequest();
        void AbortWriteRequest();
        bool IsWriting { get; }
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        IBasicParameterValueCache Clone();
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        bool HasChanges { get; }
        void ClearChanges();
        event Action Changed;
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool IsValued { get; }

        void ReadValueFinished(bool succeeded, TextValue value);
    }
}
