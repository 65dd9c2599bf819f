/*
 * Disposable view that is also an IDeviceApplicationsProvider, with Pages, a localized Name and
 * IsDisposed, and shares Pages through AddShare and RemoveShare.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    public interface IView : IDisposable, IDeviceApplicationsProvider
    {
        PageCollection Pages { get; }
        LocalizedString Name { get; }
        bool IsDisposed { get; }

        void AddShare(
            Page page);

        void RemoveShare(
            Page page);
    }
}
