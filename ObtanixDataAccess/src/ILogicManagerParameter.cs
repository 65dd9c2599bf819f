/*
 * Contract for a logic-manager parameter whose Value is an untyped object, unlike its cache's
 * LogicManagerValue. Delays are validated against a culture. The second WriteValue overload adds a
 * priority, and both overloads accept an optional writeLock.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface ILogicManagerParameter : IUpdateValue, IParameter
    {
        LogicManagerDescriptor Descriptor { get; }
        bool IsValidDelay(string input, CultureInfo cultureInfo);
        bool IsValidPartialDelay(string inputValue, System.Globalization.CultureInfo cultureInfo);
        void WriteValue(object value, WriteFinishedDelegate writeFinished, object writeLock = null);
        void WriteValue(object value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        object Value { get; set; }
    }
}
