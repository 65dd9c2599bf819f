using System;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.Sharing;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Defines the API for modifying and accessing the the Sharing of a Tool.
    /// </summary>
    public interface ISharingService
    {
        /// <summary>
        /// Fired when the sharing has changed for any reason.
        /// </summary>
        event Action SharingUpdated;

        /// <summary>
        /// Starts a SharingUI session, populated with the Tool's Pages as top level
        /// items and the containers (GroupBox, TabControl, TabPage) within these Pages to select from.
        /// </summary>
        /// <param name="control">The control to be shared.</param>
        /// <param name="shareUI">The UI for the sharing.</param>
        void DisplaySharingContainers(
            Control control,
            ISharingUI shareUI);

        /// <summary>
        /// Starts a SharingUI session, populated with the Tool's Pages and containers (GroupBox, TabControl, TabPage)
        /// within these Pages to select from. 
        /// </summary>
        /// <param name="page">The Page to be shared.</param>
        /// <param name="shareUI">THe UI for the sharing.</param>
        void DisplaySharingViews(
            Page page,
            ISharingUI shareUI);

        /// <summary>
        /// Updates the sharing of a specified control with the Pages that the user 
        /// selects from a SharingUI session.
        /// </summary>
        /// <param name="control">The control to be shared.</param>
        /// <param name="shareUI">The UI that passes in the Pages to share with the Control.</param>
        void UpdateSharing(
            Control control,
            ISharingUI shareUI);

        /// <summary>
        /// Updates the sharing of a specified page with the Views or containers (GroupBox, TabControl, or TabPage) that the
        /// user selects from a SharingUI session.
        /// </summary>
        /// <param name="page">The page to be shared.</param>
        /// <param name="shareUI">THe UI that passes back the Views to share with the Page</param>
        void UpdateSharing(
            Page page,
            ISharingUI shareUI);

        /// <summary>
        /// Determines whether the specified control has been shared.
        /// </summary>
        /// <param name="control">The control to test whether it is shared or not.</param>
        /// <returns>Returns true if the control is already shared.</returns>
        bool IsShared(
            Control control);

        /// <summary>
        /// Determines whether the specified page has been shared.
        /// </summary>
        /// <param name="page">The page to test whether it is shared or not.</param>
        /// <returns>Returns true if the page is already shared.</returns>
        bool IsShared(
            Page page);
    }
}
