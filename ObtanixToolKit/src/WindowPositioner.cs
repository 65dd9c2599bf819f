/*
 * Restores and saves window bounds in ApplicationProperties under a caller-chosen key, for both
 * Windows Forms forms and WPF windows. Each SetWindowPosition overload applies any saved bounds
 * with a manual start position, then hooks the close event to store the bounds again. The start
 * position only takes effect if set before the window is shown. Saved bounds are used only if they
 * are a Rectangle that overlaps some screen's working area; otherwise the window keeps its default
 * placement.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Puts a window where the user left it the last time: its bounds are kept in the application
    /// properties under the window's key when it closes, and given back when it opens again (if
    /// they still lie on a screen).
    /// </summary>
    public class WindowPositioner
    {
        /// <summary>
        /// The only instance; the private constructor keeps others from being made.
        /// </summary>
        public static readonly WindowPositioner Singleton = new WindowPositioner();

        private WindowPositioner()
        {
        }

        public void SetWindowPosition(Form form, string key)
        {
            Rectangle? bounds = GetSavedBounds(key);
            if (bounds.HasValue)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = bounds.Value;
            }
            form.FormClosed += (sender, e) =>
            {
                // A maximised or minimised form does not report its normal placement, so nothing
                // is saved then and the earlier value stays.
                if (form.WindowState == FormWindowState.Normal)
                {
                    ApplicationProperties.Singleton.SetProperty(key, form.Bounds);
                }
            };
        }

        public void SetWindowPosition(System.Windows.Window window, string key)
        {
            Rectangle? bounds = GetSavedBounds(key);
            if (bounds.HasValue)
            {
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                window.Left = bounds.Value.Left;
                window.Top = bounds.Value.Top;
                window.Width = bounds.Value.Width;
                window.Height = bounds.Value.Height;
            }
            window.Closed += (sender, e) =>
            {
                if (window.WindowState == System.Windows.WindowState.Normal)
                {
                    // WPF positions are doubles and the casts truncate, e.g. a Left of 100.7 is
                    // saved as 100.
                    ApplicationProperties.Singleton.SetProperty(key, new Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height));
                }
            };
        }

        private static Rectangle? GetSavedBounds(string key)
        {
            object saved = ApplicationProperties.Singleton.GetProperty(key);
            // A missing key and a value of another type both end here with null.
            if (!(saved is Rectangle))
            {
                return null;
            }
            Rectangle bounds = (Rectangle)saved;
            foreach (Screen screen in Screen.AllScreens)
            {
                // Any overlap is enough: bounds at x -500 with width 600 still reach a screen
                // starting at 0, so they are restored.
                if (screen.WorkingArea.IntersectsWith(bounds))
                {
                    return bounds;
                }
            }
            return null;
        }
    }
}
