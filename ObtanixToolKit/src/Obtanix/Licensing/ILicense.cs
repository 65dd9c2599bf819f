using System;
using System.Windows.Forms;

namespace Obtanix.Licensing
{
    /// <summary>
    /// Presents an interface for an object (typically a Form) to attach to and receive
    /// status notification from the license authorization hardware or other routines.
    /// </summary>
    public interface ILicense : IDisposable
    {
        /// <summary>
        /// This method will determine whether or not the tool is authorized.
        /// </summary>
        /// <returns>True if the tool is authorized.</returns>
        bool IsAuthorized();

        /// <summary>
        /// Pops up a dialog box to allow the use to authorize a tool.
        /// </summary>
        /// <param name="owner">Owner window</param>
        /// <returns>True if the user authorized the tool.</returns>
        bool Authorize(IWin32Window owner);

        /// <summary>
        /// Determines whether or not an option has been authorized.
        /// </summary>
        /// <param name="optionNumber">The option to check.</param>
        /// <returns>True if the option is available.</returns>
        bool IsOptionAvailable(int optionNumber);

        /// <summary>
        /// Allows the Kit to transfer a tools' licenses onto a new system.
        /// </summary>
        /// <param name="directoryName">The path of the directory containing the license infromation to retrieve.</param>
        void TransferLicIn(string directoryName);

        /// <summary>
        /// Allows the Kit to transfer a tools' licenses off a system. This means deleteing the licenses.
        /// </summary>
        /// <param name="directoryName">The path of the directory containing the license infromation to retrieve.</param>
        void TransferLicOut(string directoryName);

        /// <summary>
        /// Allows the tools to tell the licensing system where to store the license once retrieved for use.
        /// </summary>
        /// <param name="directoryName">The path of the directory containing the license infromation to retrieve.</param>
        void RegisterLicTransfer(string directoryName);
    }
}
