/*
 * Contract for a single-valued parameter, which INumericParameter extends with arithmetic. Three
 * write methods are declared here. WriteValue2 and the second WriteValue overload take a priority,
 * and all three accept an optional writeLock that defaults to null.
 */
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IBasicParameter : IBasicOrArrayParameter, IUpdateValue, IParameter
    {
        IWriteConstraint WriteConstraint { get; }
        uint NonVolatileGroupId { get; }
        string ValueAsString(string numberFormat, CultureInfo cultureInfo);
        IBasicParameter Clone();
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        bool IsValidValue(TextValue inputValue);
        bool IsDerived { get; }
    }
}
