/*
 * Keeps one buffered ParameterDocument per device session, so edits can be held back and then
 * either written to the devices or discarded. It follows the network that the provider supplies
 * and subscribes to each device's events. It creates or drops a buffer when a device's parameter
 * document becomes available or unavailable, and tells the registry each time. ApplyChanges builds
 * one writer per session and runs them one after another: each writer's finish or failure callback
 * starts the next. When all are done, the buffers are marked unchanged and handed back to the
 * registry, and WriteFinished reports the result.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Licensing;

namespace Obtanix.ToolKit.BufferedEditing
{
   public class BufferedEditingViewModel
   {
      private INetworkProvider _networkProvider;
      private INetwork _network;

      /// <summary>
      /// Receives ParametersAvailable and ParametersUnavailable for every buffer as buffers are
      /// created, withdrawn for a write, returned or disposed.
      /// </summary>
      private ParameterDocumentUserRegistry _parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();

      /// <summary>
      /// Entries are added in ParameterDocumentAvailable and removed in
      /// ParameterDocumentUnavailable. CancelChanges replaces the values but keeps the same keys.
      /// </summary>
      private Dictionary<ISession, ParameterDocument> _valueStores = new Dictionary<ISession, ParameterDocument>();

      /// <summary>
      /// Non-null only from ApplyChanges until the last writer has finished; IsWriting is read from
      /// this.
      /// </summary>
      private List<ParameterWriter> _parameterWriters;
      /// <summary>
      /// List enumerators are structs, so this is held in a field and MoveNext advances the stored
      /// copy across the asynchronous writer callbacks.
      /// </summary>
      private List<ParameterWriter>.Enumerator _parameterWriterEnumerator;
      /// <summary>
      /// Set by any failing writer and read once at the end to choose the WriteFinished arguments.
      /// </summary>
      private bool _writeFailed;
      private bool _invalidState;

      private Action<bool> _deviceAvailabilityChanged;

      public BufferedEditingViewModel(INetworkProvider networkProvider, ILicenseProvider licenseProvider)
      {
         _networkProvider = networkProvider;

         // With no provider, no network is ever followed and no buffers are created.
         if (_networkProvider != null)
         {
            _networkProvider.NetworkChanged += NetworkChanged;
         }
      }

      public void Dispose()
      {
         // Explicity clear and dispose of the param doc user registry, since the other entities in this file may not have a Dispose() flow
         _parameterDocumentUserRegistry.ClearListeners();
         _parameterDocumentUserRegistry.Dispose();
         if (_networkProvider != null)
         {
            _networkProvider.NetworkChanged -= NetworkChanged;
         }

         if (_network != null)
         {
            // Passing null detaches DeviceCreated from the current network through the same path
            // used when the network changes.
            NetworkChanged(null);
            _network = null;
         }
      }

      public bool IsWriting
      {
         get { return _parameterWriters != null; }
      }

      public int TotalParametersToWrite { get; private set; }

      public int ParametersWritten { get; private set; }

      public bool HasBufferedChanges
      {
         get
         {
            // While writing, the buffers have been withdrawn from the registry, so no pending
            // changes are reported.
            if (IsWriting)
            {
               return false;
            }
            else
            {
               foreach (ParameterDocument paramDoc in _valueStores.Values)
               {
                  if (paramDoc.HasChanged)
                  {
                     return true;
                  }
               }

               return false;
            }
         }
      }

      public bool IsInvalidState
      {
         get { return _invalidState; }
         set
         {
            _invalidState = value;
            if (InvalidStateChanged != null)
            {
               InvalidStateChanged(value);
            }
         }
      }

      public event Action<int> ParameterWritten;

      public event Action<bool, string> WriteFinished;

      public event Action<BufferedEditingViewModel> HasBufferedChangesChanged;

      public event Action<bool> InvalidStateChanged;
      
      public event Action<bool> DeviceAvailabilityChanged
      {
         add
         {
            // A handler that is already subscribed is ignored. For a new one, all subscribers are
            // invoked at once with the current availability.
            if (_deviceAvailabilityChanged != null && Array.IndexOf(_deviceAvailabilityChanged.GetInvocationList(), value) >= 0)
            {
               return;
            }

            _deviceAvailabilityChanged += value;
            SignalDeviceAvailabilityChanged();
         }

         remove
         {
            _deviceAvailabilityChanged -= value;
         }
      }

      public ParameterDocumentUserRegistry GetParameterDocumentUserRegistry()
      {
         return _parameterDocumentUserRegistry;
      }

      public void CancelChanges()
      {
         foreach (ParameterDocument paramDoc in _valueStores.Values)
         {
            // The registry is told before each buffer is unhooked and disposed, so users stop
            // touching it first.
            _parameterDocumentUserRegistry.ParametersUnavailable(paramDoc);
            paramDoc.Changed -= ValueStoreChanged;
            paramDoc.Dispose();
         }

         // The sessions are copied before Clear, because Clear also empties the keys being
         // iterated.
         ISession[] sessions = GetSessions();
         _valueStores.Clear();
         foreach (ISession session in sessions)
         {
            // Needs _network to be set, since the new buffer is built from the device's current
            // document.
            _valueStores.Add(session, CreateAndInitializeValueStore(session));
         }

         foreach (ParameterDocument paramDoc in _valueStores.Values)
         {
            _parameterDocumentUserRegistry.ParametersAvailable(paramDoc);
         }

         SignalHasBufferdChangesChanged();
      }

      private ISession[] GetSessions()
      {
         List<ISession> sessions = new List<ISession>();
         foreach (ISession session in _valueStores.Keys)
         {
            sessions.Add(session);
         }

         return sessions.ToArray();
      }

      private ParameterDocument CreateAndInitializeValueStore(ISession session)
      {
         Device dev = _network.GetDevice(session);
         IParameterDocument paramDoc = dev.ParameterDocument;
         // The new buffer's parameters come from a builder over the device's own document, and it
         // gets a fresh ChangeStatus.
         ParameterDocument result = new ParameterDocument(paramDoc.DesignedDeviceApplication,
            session,
            new Obtanix.DataAccess.BufferedEditing.ParameterBuilder(paramDoc),
            null,
            null,
            new ChangeStatus());
         // Buffer edits raise HasBufferedChangesChanged through this handler.
         result.Changed += ValueStoreChanged;
         return result;
      }

      private void NetworkChanged(INetwork network)
      {
         // Detaching from the old network first keeps DeviceCreated from firing from two networks.
         if (_network != null)
         {
            _network.DeviceCreated -= DeviceCreated;
         }

         _network = network;

         if (_network != null)
         {
            _network.DeviceCreated += DeviceCreated;
            // The devices already there (a page shown after connecting) are followed the same way.
            foreach (Device device in _network.Devices)
            {
               DeviceCreated(device);
               // Only connected devices that already have a document get a buffer now. The others
               // get one later through the ParameterDocumentAvailable event.
               if (device.ParameterDocument != null && device.Session.IsConnected)
               {
                  ParameterDocumentAvailable(device.ParameterDocument);
               }
            }
         }
      }

      private void ValueStoreChanged(object obj)
      {
         SignalHasBufferdChangesChanged();
      }

      private void SignalHasBufferdChangesChanged()
      {
         if (HasBufferedChangesChanged != null)
         {
            HasBufferedChangesChanged(this);
         }
      }

      public void ApplyChanges()
      {
         foreach (ParameterDocument paramDoc in _valueStores.Values)
         {
            // Buffers are withdrawn from registry users for the whole write and are returned in
            // ResetValueStores.
            _parameterDocumentUserRegistry.ParametersUnavailable(paramDoc);
         }

         TotalParametersToWrite = 0;
         ParametersWritten = 0;
         _writeFailed = false;

         // Creating the list first makes IsWriting true before any writer starts.
         _parameterWriters = new List<ParameterWriter>();

         ISession[] sessions = GetSessions();
         foreach (ISession session in sessions)
         {
            IParameterDocument paramDoc = _network.GetDevice(session).ParameterDocument;
            ParameterWriter parameterWriter = _valueStores[session].GetParameterWriter(
               paramDoc,
               ParameterDocumentWriteFinished,
               ParameterDocumentWriteFailed);
            // The total is summed over sessions. For example, writers with 3 and 5 parameters give
            // 8, and ParametersWritten counts up towards it.
            TotalParametersToWrite += parameterWriter.ParameterCount;
            _parameterWriters.Add(parameterWriter);
         }

         _parameterWriterEnumerator = _parameterWriters.GetEnumerator();
         // Starts the chain. With no sessions, MoveNext fails at once and WriteFinished(true,
         // null) fires before ApplyChanges returns.
         WriteNextParameters();
      }

      private void WriteNextParameters()
      {
         // Detaches the previous writer's progress event. Before the first MoveNext, Current is
         // null and this is skipped.
         if (_parameterWriterEnumerator.Current != null)
         {
            _parameterWriterEnumerator.Current.ParameterWritten -= ParameterDocumentParameterWritten;
         }

         if (!_parameterWriterEnumerator.MoveNext())
         {
            // we're done
            _parameterWriters = null;

            // _parameterWriters is already null here, so IsWriting is false when handlers of the
            // change signal read HasBufferedChanges.
            ResetValueStores();

            if (WriteFinished != null)
            {
               // The success flag is the inverse of _writeFailed, and a message is passed only on
               // failure.
               WriteFinished(!_writeFailed, (_writeFailed ? "Some parameters could not be written.  Select 'Help' and then 'Diagnostic Log...' from the menu for details." : null));
            }
         }
         else
         {
            _parameterWriterEnumerator.Current.ParameterWritten += ParameterDocumentParameterWritten;
            // The writer later calls ParameterDocumentWriteFinished or
            // ParameterDocumentWriteFailed, which re-enters WriteNextParameters to move on.
            _parameterWriterEnumerator.Current.Start();
         }
      }

      private void ResetValueStores()
      {
         foreach (ParameterDocument valueStore in _valueStores.Values)
         {
            // Change flags are cleared whether or not some writes failed.
            valueStore.ClearChanged();
            _parameterDocumentUserRegistry.ParametersAvailable(valueStore);
         }

         SignalHasBufferdChangesChanged();
      }

      private void ParameterDocumentParameterWritten(int numParameters)
      {
         // Each callback adds one to the running count, and subscribers receive the new count.
         ParametersWritten++;
         if (ParameterWritten != null)
         {
            ParameterWritten(ParametersWritten);
         }
      }

      private void ParameterDocumentWriteFinished()
      {
         WriteNextParameters();
      }

      private void ParameterDocumentWriteFailed(string reason)
      {
         // The failure is only recorded. The chain goes on with the next writer, so one device's
         // failure does not stop the others.
         _writeFailed = true;
         WriteNextParameters();
      }

      private void DeviceCreated(Device device)
      {
         device.ParameterDocumentAvailable += ParameterDocumentAvailable;
         device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
         device.Disposed += DeviceDisposed;

         // Security changes are followed only for devices that support them. Removing the handler
         // later is harmless either way.
         if (device.SupportsSecurity)
         {
            device.SecurityLevelChanged += DeviceSecurityLevelChanged;
         }

         SignalDeviceAvailabilityChanged();
      }

      private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
      {
         ParameterDocument valueStore = null;
         // An existing buffer for the session is kept, so a repeated notification neither replaces
         // it nor loses its edits.
         if (_valueStores.ContainsKey(parameterDocument.Session))
         {
            valueStore = _valueStores[parameterDocument.Session];
         }
         else
         {
            valueStore = CreateAndInitializeValueStore(parameterDocument.Session);
            _valueStores.Add(parameterDocument.Session, valueStore);
         }

         _parameterDocumentUserRegistry.ParametersAvailable(valueStore);
      }

      private void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
      {
         if (!_valueStores.ContainsKey(parameterDocument.Session))
         {
            return;
         }

         // The registry is told first, then the buffer is removed from the map, unhooked and
         // disposed.
         ParameterDocument valueStore = _valueStores[parameterDocument.Session];
         _parameterDocumentUserRegistry.ParametersUnavailable(valueStore);
         _valueStores.Remove(parameterDocument.Session);
         valueStore.Changed -= ValueStoreChanged;
         valueStore.Dispose();
         valueStore = null;
      }

      private void DeviceDisposed(Device device)
      {
         device.Disposed -= DeviceDisposed;
         device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
         device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
         // Unsubscribing a handler that was never added has no effect, so this needs no
         // SupportsSecurity check.
         device.SecurityLevelChanged -= DeviceSecurityLevelChanged;

         SignalDeviceAvailabilityChanged();
      }

      private void DeviceSecurityLevelChanged(Device device)
      {
         // Forwarded so registry users can react to the device's new security level.
         _parameterDocumentUserRegistry.DeviceSecurityLevelChanged(device);
      }

      private void SignalDeviceAvailabilityChanged()
      {
         if (_deviceAvailabilityChanged != null)
         {
            // True only when a network is set and it has at least one device.
            _deviceAvailabilityChanged(_network != null && _network.Devices.Length > 0);
         }
      }
   }
}
