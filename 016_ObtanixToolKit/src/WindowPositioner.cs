using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Puts a window where the user last left it and remembers where it is left. The bounds and
    /// whether it was maximized are kept in the application properties under the window's key.
    /// </summary>
    public class WindowPositioner
    {
        private static readonly WindowPositioner _singleton = new WindowPositioner();

        public static WindowPositioner Singleton
        {
            get { return _singleton; }
        }

        /// <summary>
        /// Restores the form's last bounds when they are still on a screen, and stores its bounds
        /// under the key when it closes.
        /// </summary>
        public void SetWindowPosition(Form form, string key)
        {
            object saved = ApplicationProperties.Singleton.GetProperty(key);
            if (saved is Rectangle)
            {
                Rectangle bounds = (Rectangle)saved;
                if (IsOnScreen(bounds))
                {
                    form.StartPosition = FormStartPosition.Manual;
                    form.Bounds = bounds;
                }
            }
            if (true.Equals(ApplicationProperties.Singleton.GetProperty(key + "Maximized")))
            {
                form.WindowState = FormWindowState.Maximized;
            }
            form.FormClosed += delegate
            {
                bool maximized = form.WindowState == FormWindowState.Maximized;
                Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                if (form.WindowState != FormWindowState.Minimized)
                {
                    ApplicationProperties.Singleton.SetProperty(key, bounds);
                }
                ApplicationProperties.Singleton.SetProperty(key + "Maximized", maximized);
            };
        }

        /// <summary>
        /// A window is placed back only where its title bar can be reached on some screen.
        /// </summary>
        private static bool IsOnScreen(Rectangle bounds)
        {
            Rectangle titleBar = new Rectangle(bounds.X, bounds.Y, bounds.Width, SystemInformation.CaptionHeight);
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.IntersectsWith(titleBar))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
