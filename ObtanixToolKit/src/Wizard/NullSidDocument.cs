/*
 * Gives an ISidDocument that carries only an application identifier. Every descriptor collection
 * is empty, every optional descriptor and function is null, and the security, group and settings
 * flags are false, so code reading it finds no parameter to show or convert. NonVolatileProtocol
 * is the only member that can be set.
 */
using System.Collections;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// The SID of a device whose application has none to offer (as while its new application
    /// is loaded): its identifier, and no parameters, functions, groups or security.
    /// </summary>
    public class NullSidDocument : ISidDocument
    {
        /// <summary>
        /// This one empty Hashtable is returned by all nine IDictionary descriptor properties of
        /// every instance.
        /// </summary>
        private static readonly IDictionary Empty = new Hashtable();
        private readonly ApplicationIdentifier _identifier;

        public NullSidDocument(ApplicationIdentifier identifier)
        {
            _identifier = identifier;
        }

        public string Specification => string.Empty;
        public ApplicationIdentifier Identifier => _identifier;
        public uint? IdentifierAddress => null;
        public string SidSchema => string.Empty;
        /// <summary>
        /// Without an identifier the description is an empty string, not null.
        /// </summary>
        public string ApplicationDescription => _identifier == null ? string.Empty : _identifier.ToString();
        public int HandleSize => 4;
        public bool IsMostSignificantByteFirst => true;
        public bool StrictSpecificationCompatibility => false;
        /// <summary>
        /// The only settable member. It holds the enum's default value until it is set.
        /// </summary>
        public NonVolatileProtocolType NonVolatileProtocol { get; set; }
        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration => null;
        public bool AllowSettingsGroupCombinations => false;
        public bool AllowPartialSettingsCreation => false;
        public bool EnforceStrictSettingsConversion => false;
        public bool AllowSettingsCreationFromDefaultValues => false;
        public FunctionDescriptor PreSettingsLoadFunction => null;
        public FunctionDescriptor PostSettingsLoadFunction => null;
        public IDictionary ParameterDescriptors => Empty;
        public IDictionary ArrayDescriptors => Empty;
        public IDictionary LookupTableDescriptors => Empty;
        public IDictionary ConstantDescriptors => Empty;
        public IDictionary GroupDescriptors => Empty;
        public IDictionary FunctionDescriptors => Empty;
        public IDictionary EventStatusDescriptors => Empty;
        public IDictionary BitVectorEventDescriptors => Empty;
        public IDictionary LogicManagerDescriptors => Empty;
        /// <summary>
        /// A new empty dictionary is made on each read, and the list and array below work the same
        /// way. Unlike the shared Hashtable, a caller's changes to them reach no other caller.
        /// </summary>
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors => new Dictionary<ParameterName, StructureParameterDescriptor>();
        public SecurityDescriptor SecurityDescriptor => null;
        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors => new List<CommandSecurityLevelDescriptor>();
        public bool SupportsSecurity => false;
        public bool SupportsGroups => false;
        public IFunctionDescriptor NonVolatileGroupSaveFunction => null;
        public FunctionDescriptor NonVolatileGroupPrepareFunction => null;
        public uint[] NonVolatileGroupIds => new uint[0];

        /// <summary>
        /// Nothing is held that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
