using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Tells the user things in message boxes owned by the main window, and shows the wait cursor
    /// over the program while it is busy.
    /// </summary>
    public class WpfUserInteraction : IUserInteraction
    {
        private readonly Window _owner;
        private readonly string _productName;
        private int _waitCount;

        public WpfUserInteraction(Window owner, string productName)
        {
            _owner = owner;
            _productName = productName;
        }

        /// <summary>
        /// True between a Wait and its matching StopWaiting.
        /// </summary>
        public bool IsWaiting
        {
            get { return _waitCount > 0; }
        }

        public void Wait()
        {
            if (_waitCount++ == 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
        }

        public void StopWaiting()
        {
            if (_waitCount > 0 && --_waitCount == 0)
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void InformUser(string title, string message)
        {
            Show(title, message, MessageBoxImage.Information);
        }

        public void DisplayError(string title, string message)
        {
            Show(title, message, MessageBoxImage.Error);
        }

        /// <summary>
        /// The message is shown with the normal cursor, which comes back afterwards.
        /// </summary>
        private void Show(string title, string message, MessageBoxImage image)
        {
            Cursor cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            MessageBox.Show(_owner, message, string.IsNullOrEmpty(title) ? _productName : title, MessageBoxButton.OK, image);
            Mouse.OverrideCursor = cursor;
        }
    }
}
