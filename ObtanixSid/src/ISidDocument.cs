/*
 * Declares what tools can read from a loaded SID: header values, settings rules, descriptor
 * tables, and security and non-volatile save information. It extends IDisposable, so whoever holds
 * a document should dispose it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A device application's Service Interface Definition: its header and the descriptors of
    /// everything the device offers. The dictionaries are keyed by ParameterName.
    /// </summary>
    public interface ISidDocument : IDisposable
    {
        string Specification { get; }
        ApplicationIdentifier Identifier { get; }
        uint? IdentifierAddress { get; }
        string SidSchema { get; }
        string ApplicationDescription { get; }
        int HandleSize { get; }
        bool IsMostSignificantByteFirst { get; }
        bool StrictSpecificationCompatibility { get; }
        /// <summary>
        /// The only settable member, so callers can change the non-volatile protocol the document
        /// reports.
        /// </summary>
        NonVolatileProtocolType NonVolatileProtocol { get; set; }
        XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration { get; }

        bool AllowSettingsGroupCombinations { get; }
        bool AllowPartialSettingsCreation { get; }
        bool EnforceStrictSettingsConversion { get; }
        bool AllowSettingsCreationFromDefaultValues { get; }
        FunctionDescriptor PreSettingsLoadFunction { get; }
        FunctionDescriptor PostSettingsLoadFunction { get; }

        /// <summary>
        /// These tables are non-generic, so callers must cast each value they take out.
        /// </summary>
        IDictionary ParameterDescriptors { get; }
        IDictionary ArrayDescriptors { get; }
        IDictionary LookupTableDescriptors { get; }
        IDictionary ConstantDescriptors { get; }
        IDictionary GroupDescriptors { get; }
        IDictionary FunctionDescriptors { get; }
        IDictionary EventStatusDescriptors { get; }
        IDictionary BitVectorEventDescriptors { get; }
        IDictionary LogicManagerDescriptors { get; }
        /// <summary>
        /// The one typed table; its values need no cast.
        /// </summary>
        Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; }

        SecurityDescriptor SecurityDescriptor { get; }
        List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors { get; }
        bool SupportsSecurity { get; }
        bool SupportsGroups { get; }

        IFunctionDescriptor NonVolatileGroupSaveFunction { get; }
        FunctionDescriptor NonVolatileGroupPrepareFunction { get; }
        uint[] NonVolatileGroupIds { get; }
    }
}
