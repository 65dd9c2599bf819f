/*
 * Caches one structure parameter's value on top of IUpdateValue refreshing. It adds prioritised
 * writes, aborting of pending reads or writes, tracking and clearing of changes, and read and
 * write restriction flags.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface IStructureParameterValueCache : IUpdateValue
    {
        bool IsWriting { get; }

        void BeUnvalued();

        void WriteValue( TextValue value, WriteFinishedDelegate writeFinished, int priority );

        void AbortReadRequest();

        void AbortWriteRequest();

        bool HasChanges { get; }

        void ClearChanges();

        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }

        TextValue TextValue { get; }
        bool IsValued { get; }

        event System.Action Changed;
    }
}
