/*
 * Declares a settings document that holds parameters built from SID descriptors. Each kind of
 * descriptor has an AddSetting overload that creates the setting either with no value or with an
 * initial value, and settings can later be looked up by name or removed. The document can be
 * associated with a SID document and reports the specification and application it describes,
 * whether it is partial, and its notes. Saving reports its outcome through separate success and
 * failure callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    /// <summary>
    /// Reports whether saving one setting worked, together with that setting's name.
    /// </summary>
    public delegate void SaveSettingDelegate( Boolean successful, ParameterName settingName );
    
    public delegate void SaveFailedDelegate( string failure );

    public enum WriteSettingResult
    {
        Success,
        Fail,
        InvalidSetting
    }
    /// <summary>
    /// InvalidSetting is a third outcome: a setting the device cannot take was not written, which
    /// is not reported as a failure to write.
    /// </summary>
    public delegate void WriteSettingDelegate( WriteSettingResult result, ParameterName settingName );


    public interface ISettingsFile : ISearchableParameterDocument, IDescriptorProvider
    {
        ILogicManagerParameter AddSetting( LogicManagerDescriptor descriptor );
        IParameter AddSetting( ParameterDescriptor descriptor );
        IParameter AddSetting( ParameterDescriptor descriptor, TextValue value );
        IParameter AddSetting( LookupTableDescriptor descriptor );
        /// <summary>
        /// For a lookup table, the initial content is an output value plus a list of index values.
        /// </summary>
        IParameter AddSetting( LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues );
        IParameter AddSetting( StructureParameterDescriptor descriptor );
        IParameter AddSetting( StructureParameterDescriptor descriptor, TextValue value );
        IParameter AddDerivedSettingWithExistingBaseParameter( ParameterDescriptor derivedDescriptor );
        /// <summary>
        /// The ISynchronizeInvoke has the same type that ISession exposes as SynchronizingObject,
        /// which lets events be raised on the thread that created the object.
        /// </summary>
        void Save( Action saveFinished, Action<string> saveFailed, ISynchronizeInvoke synchronizeObject );
        void RemoveSetting( ParameterName name );

        void AssociateWith( ISidDocument sidDocument );

        IParameter GetIParameter( ParameterName paramName );

        String SidSpecification { get; }
        ApplicationIdentifier SidIdentifier { get; }
        String ApplicationDescription { get; }
        Boolean StrictSpecificationCompatibility { get; }
        Boolean PartialSettingsCreationAllowed { get; }
        Boolean IsPartial { get; }

        string Notes { get; set; }

    }
}
