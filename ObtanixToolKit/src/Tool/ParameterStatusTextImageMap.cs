/*
 * Two static tables keyed by ParameterStatus supply a status's message and its ComponentImageList
 * image, and GetText and GetImageIndex each read one of them by direct indexing. None and OK map
 * to an empty string and NoImage, so nothing is shown for a healthy or unset status. Several
 * statuses share an image: both security statuses give Restricted, while not found, offline and
 * incompatible give Error, so only the text tells them apart. Both lookups are static, so callers
 * use the class without creating an instance.
 */
using System;
using System.Collections.Generic;
using Obtanix.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Settings.Display;
using Obtanix.ToolKit.Tool.BufferedEditingPanel;
using Obtanix.ToolKit.Tool.Analog;
using Obtanix.ToolKit.Tool.Dropdown;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Maps a ParameterStatus to its status text and its icon index in ComponentImageList.
    /// </summary>
    internal class ParameterStatusTextImageMap
    {
        /// <summary>
        /// Creates an instance that holds no state; every lookup goes through the static tables, so
        /// no instance is needed to call them.
        /// </summary>
        public ParameterStatusTextImageMap()
        {
        }

        /// <summary>
        /// For example, ComponentOffline gives "Value Unavailable", while None and OK give
        /// String.Empty, so a caller that shows text only when it is non-empty shows nothing for
        /// them.
        /// </summary>
        internal static string GetText(ParameterStatus parameterStatus)
        {
            // Throws KeyNotFoundException for any status missing from the table; add new statuses
            // to both tables.
            return ErrorTextParamStatusMapping[parameterStatus];
        }

        /// <summary>
        /// For example, InsufficientSecurityLevelForRead and InsufficientSecurityLevelForWrite both
        /// give the Restricted value, so they show the same icon; a status absent from
        /// ImageIndexMapping throws KeyNotFoundException here as well, even when it is present in
        /// the text table.
        /// </summary>
        internal static int GetImageIndex(ParameterStatus parameterStatus)
        {
            // Casts the enum member to its int value for use as an image list index.
            return (int)ImageIndexMapping[parameterStatus];
        }

        /// <summary>
        /// None and OK have no text, so no message shows for them.
        /// </summary>
        private static readonly Dictionary<ParameterStatus, string> ErrorTextParamStatusMapping = new Dictionary<ParameterStatus, string>
                                                                          {
                                                                              {ParameterStatus.None, String.Empty},
                                                                              {ParameterStatus.OK, String.Empty},
                                                                              {ParameterStatus.ParameterNotFound, "This parameter could not be found."},
                                                                              {ParameterStatus.InsufficientSecurityLevelForRead, "The current security level does not allow read access to this value."},
                                                                              {ParameterStatus.InsufficientSecurityLevelForWrite, "The current security level does not allow write access to this value."},
                                                                              {ParameterStatus.ComponentOffline, "Value Unavailable"},
                                                                              {ParameterStatus.ParameterNotCompatibleWithComponent, "The parameter is not compatible with this component."},
                                                                          };

        /// <summary>
        /// None and OK show no icon.
        /// </summary>
        private static readonly Dictionary<ParameterStatus, ComponentImageList.Images> ImageIndexMapping = new Dictionary<ParameterStatus, ComponentImageList.Images>
                                                                {
                                                                              {ParameterStatus.None, ComponentImageList.Images.NoImage},
                                                                              {ParameterStatus.OK, ComponentImageList.Images.NoImage},
                                                                              {ParameterStatus.ParameterNotFound, ComponentImageList.Images.Error},
                                                                              {ParameterStatus.InsufficientSecurityLevelForRead, ComponentImageList.Images.Restricted},
                                                                              {ParameterStatus.InsufficientSecurityLevelForWrite, ComponentImageList.Images.Restricted},
                                                                              {ParameterStatus.ComponentOffline, ComponentImageList.Images.Error},
                                                                              {ParameterStatus.ParameterNotCompatibleWithComponent, ComponentImageList.Images.Error},
                                                                          };
    }
}
