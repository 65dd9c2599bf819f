using System;
using System.Collections;

namespace Obtanix.Settings
{
    /// <summary>
    /// Lets the user give values to settings of a file, as a conversion asks when it cannot fill
    /// them itself.
    /// </summary>
    public interface ISettingsEditor
    {
        /// <summary>
        /// descriptors holds the IParameterDescriptors of the settings to edit; editFinished is
        /// called once the user is done.
        /// </summary>
        void EditSettings(SettingsFile settings, ArrayList descriptors, Action editFinished);
    }
}
