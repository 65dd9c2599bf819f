/*
 * Works in two passes over every online view of the tool document. First, while the wait indicator
 * shows, each device without a SID gets the first compatible SID the provider returns, and the
 * devices for which none is found are remembered. Then, after the wait indicator is stopped, a
 * selector dialog is shown for each remembered device in turn. A cancelled dialog leaves that
 * device unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Gives the designed devices of a tool's views their SIDs, to design with: each device that
    /// has none gets the first SID file of its specification the SID provider finds; for one it
    /// does not find, the user is asked to choose a SID (cancel leaves the device without).
    /// </summary>
    public class SidDocumentAssigner
    {
        private readonly IServiceContainer _serviceContainer;

        public SidDocumentAssigner(IServiceContainer serviceContainer)
        {
            _serviceContainer = serviceContainer;
        }

        public void AssignSidDocuments(Window owner, IUserInteraction userInteraction, ToolDocument toolDocument)
        {
            var provider = (ISidDocumentProvider)_serviceContainer.GetService(typeof(ISidDocumentProvider));
            // Each device is kept together with its view because SetDeviceSidDocument is called on
            // the view that holds the device.
            var notFound = new List<KeyValuePair<OnlineView, DesignedDeviceApplication>>();
            userInteraction.Wait();
            try
            {
                foreach (OnlineView view in toolDocument.OnlineViews)
                {
                    foreach (DesignedDeviceApplication device in view.DeviceApplications)
                    {
                        // Devices that already have a SID keep it.
                        if (device.SidDocument != null)
                        {
                            continue;
                        }
                        // Without a registered provider nothing is ever found, so every device
                        // without a SID goes on to the dialog pass.
                        List<ISidDocument> found = provider == null ? new List<ISidDocument>() : provider.GetFirstCompatibleSidDocuments(new[] { device.Specification });
                        if (found.Count > 0)
                        {
                            view.SetDeviceSidDocument(device, found[0]);
                        }
                        else
                        {
                            notFound.Add(new KeyValuePair<OnlineView, DesignedDeviceApplication>(view, device));
                        }
                    }
                }
            }
            finally
            {
                // Placed in finally so the wait state ends even if the provider or a view throws.
                // In that case the exception passes on and no dialogs are shown.
                userInteraction.StopWaiting();
            }
            foreach (KeyValuePair<OnlineView, DesignedDeviceApplication> device in notFound)
            {
                ISidDocument sidDocument = SelectSidDocument(owner, device.Value);
                // Null means the user cancelled or the dialog produced no SID.
                if (sidDocument != null)
                {
                    device.Key.SetDeviceSidDocument(device.Value, sidDocument);
                }
            }
        }

        private ISidDocument SelectSidDocument(Window owner, DesignedDeviceApplication device)
        {
            var view = new SidSpecSelectorView();
            view.Owner = owner;
            var viewModel = new SidSpecSelectorViewModel(_serviceContainer, view);
            viewModel.Message = string.Format("No SID file of the specification {0} of the device {1} was found in the SID folders. Select the SID to design the device with.", device.Specification, device.Name);
            view.DataContext = viewModel;
            // ShowDialog returns a nullable bool. Only an explicit true counts, so Cancel or
            // closing the window gives null.
            return view.ShowDialog() == true ? viewModel.SidDocument : null;
        }
    }
}
