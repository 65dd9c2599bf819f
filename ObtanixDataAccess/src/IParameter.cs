using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    /// <summary>
    /// The IParameter interface provides the abstraction for the tool to interact with a parameter.  If the
    /// parameter represents a scalar, integer or bitfield value, then the BasicParameter interface is used
    /// instead.  The ArrayParameter interface provides the abstraction for manipulating a list of numeric
    /// (i.e. numeric lookup tables) values.  
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// Identity of the parameter within its document.
        /// </summary>
        ParameterName Name { get; }
        bool IsWriteable { get; }
        bool IsWriting { get; }
        bool IsValued { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool IsHidden { get; }
        bool HasChanges { get; }

        /// <summary>
        /// The parameter that changed is passed to handlers, so one handler can serve many
        /// parameters.
        /// </summary>
        event Action<IParameter> Changed;

        /// <summary>
        /// Registration is per user, so several callers can share a polling group without removing
        /// each other.
        /// </summary>
        void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user);
        void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user);

        /// <summary>
        /// Writes the value taken from the given document, for example when copying settings
        /// between devices.
        /// </summary>
        void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished);

        void AbortWriteRequest();
        void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo);

        bool HasSameValueAs(IParameter otherParam);
        /// <summary>
        /// Check this before HasSameValueAs, because values of different kinds are not comparable.
        /// </summary>
        bool IsComparableTo(IParameter otherParam);
        /// <summary>
        /// Returns the values that match the regex. An empty array means no match.
        /// </summary>
        string[] GetMatchingValues(Regex regex);
    }
}
