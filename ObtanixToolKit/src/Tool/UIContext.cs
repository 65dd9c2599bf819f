using System;
using System.Threading;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Runs work on the thread of the user interface. That thread is known by its synchronization
    /// context (Windows Forms and WPF install one on it): the first context seen is kept, and work
    /// coming from a thread without one is sent to it. Before any is seen, work runs where called.
    /// </summary>
    public static class UIContext
    {
        private static SynchronizationContext _uiContext;

        public static void Run(Action action)
        {
            SynchronizationContext current = SynchronizationContext.Current;
            if (current != null)
            {
                if (_uiContext == null)
                {
                    _uiContext = current;
                }
                action();
            }
            else if (_uiContext != null)
            {
                _uiContext.Send(state => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
