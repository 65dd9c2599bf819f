namespace Obtanix.ToolKit
{
    /// <summary>
    /// How the program tells the user something and shows that it is busy.
    /// </summary>
    public interface IUserInteraction
    {
        /// <summary>
        /// Shows the wait cursor until the matching StopWaiting; calls nest.
        /// </summary>
        void Wait();

        void StopWaiting();

        /// <summary>
        /// An information message; an empty or null title stands for the program's name.
        /// </summary>
        void InformUser(string title, string message);

        /// <summary>
        /// An error message; an empty or null title stands for the program's name.
        /// </summary>
        void DisplayError(string title, string message);
    }
}
