/*
 * Value store behind a logic-manager parameter, typed as LogicManagerValue, with change tracking,
 * restriction flags and abortable reads and writes. Its only WriteValue requires a priority and
 * has no writeLock.
 */
using System;


namespace Obtanix.DataAccess
{
    public interface ILogicManagerParameterValueCache : IUpdateValue
    {
        LogicManagerValue Value { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool HasChanges { get; }
        void ClearChanges();
        event Action Changed;
        void BeUnvalued();
        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writefinished, int priority);
        bool IsWriting { get; }
        void AbortReadRequest();
        void AbortWriteRequest();
    }
}
