/*
 * Exposes a login UserControl and is disposable; LogIn returns nothing, and its outcome arrives as
 * the bool of LogInAttemptCompleted.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Security
{
    public interface ISecurityLoginPanelController: IDisposable
    {
        UserControl SecurityLoginPanel { get; }

        event Action<bool> LogInAttemptCompleted;

        event Action<bool> CredentialsChanging;

        void LogIn();

        bool CredentialsAvailable { get; }
    }
}
