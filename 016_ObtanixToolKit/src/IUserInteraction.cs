namespace Obtanix.ToolKit
{
    /// <summary>
    /// How the program tells the user something and shows that it is busy (the main window's
    /// message boxes and wait cursor).
    /// </summary>
    public interface IUserInteraction
    {
        void InformUser(string caption, string message);

        void DisplayError(string caption, string message);

        void Wait();

        void StopWaiting();
    }
}
