// Test double of a device and its protocol for the DataAccess tests: not product code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Tests.DataAccess
{
    /// <summary>
    /// A device: values by parameter name (arrays space-delimited) and Servlink DA security, where
    /// writing Password sets Level and changes Random. While Deferred, replies wait for Reply().
    /// </summary>
    internal class FakeDevice
    {
        /// <summary>
        /// Keys are the parameters' DisplayName strings. Level and Random exist from the start, so
        /// a Password write can always parse Random. OpenDocument adds the SID's initial values. A
        /// name with no entry reads as null.
        /// </summary>
        public readonly Dictionary<string, string> Memory = new Dictionary<string, string> { { "Level", "0" }, { "Random", "1000" } };
        /// <summary>
        /// Every Write is logged here as "name=value" in the order it reaches the device, Password
        /// writes included. Tests compare this list to check the order of writes.
        /// </summary>
        public readonly List<string> Writes = new List<string>();
        /// <summary>
        /// Counts every Read call, whether it comes from a scalar or an array cache.
        /// </summary>
        public int Reads;
        /// <summary>
        /// When false, Send runs a reply inside the request itself, so a read or write has finished
        /// before the caller's method returns. When true, replies queue until Reply or
        /// SyncQueue.Pump.
        /// </summary>
        public bool Deferred;
        /// <summary>
        /// Only FakeValueCache.BeginWrite sets this, to the lock of the latest scalar write (null
        /// when none was given). Array writes leave it unchanged.
        /// </summary>
        public object LastWriteLock;
        /// <summary>
        /// A Password write equal to this sets Level "1", "service" sets "2", and any other value
        /// sets "0".
        /// </summary>
        public string OperatorPassword = "oper";
        /// <summary>
        /// A FIFO queue, so deferred replies run in the order their requests were made.
        /// </summary>
        private readonly Queue<Action> _replies = new Queue<Action>();

        /// <summary>
        /// Tests read this to see how many requests have gone out but are still unanswered.
        /// </summary>
        public int PendingReplies => _replies.Count;

        public void Send(Action reply)
        {
            // With Deferred false the reply runs on the caller's stack, so callbacks may fire
            // before Send returns.
            if (Deferred) _replies.Enqueue(reply); else reply();
        }

        /// <summary>
        /// Sends the replies pending now; requests they cause wait for the next call.
        /// </summary>
        public void Reply()
        {
            // The count is taken once before the loop, so replies enqueued while it runs stay
            // queued. For example, one pending write whose completion starts a queued write gives
            // count 1. That one reply runs and PendingReplies is 1 again afterwards.
            for (int count = _replies.Count; count > 0; count--) _replies.Dequeue()();
        }

        /// <summary>
        /// Queued replies are thrown away unrun, so their callbacks never fire.
        /// </summary>
        public void DropReplies() => _replies.Clear();

        public string Read(ParameterName name)
        {
            Reads++;
            string value;
            // A missing key gives null rather than an exception; the caches report null as a
            // failed or empty read.
            return Memory.TryGetValue(name.DisplayName, out value) ? value : null;
        }

        public void Write(ParameterName name, string value)
        {
            // The write is logged before it is applied, so a Password write appears with the
            // password text itself.
            Writes.Add(name.DisplayName + "=" + value);
            // Password is never stored. Instead it updates Level and Random below.
            if (name.DisplayName != "Password")
            {
                Memory[name.DisplayName] = value;
                return;
            }
            // For example, "oper" gives Level "1", "service" gives "2", and "x" gives "0".
            Memory["Level"] = value == OperatorPassword ? "1" : value == "service" ? "2" : "0";
            // Random goes up by one on every Password write, whether or not the password matched,
            // e.g. 1000 to 1001.
            Memory["Random"] = (int.Parse(Memory["Random"]) + 1).ToString();
        }
    }

    /// <summary>
    /// An ISession over one FakeDevice. It starts connected with no Security, and
    /// FakeNetwork.CreateSecurity fills Security in. Optional operations either call back with
    /// NotSupported, return false or throw NotSupportedException. Of its events, only Reconnecting,
    /// Connected and Disposed are raised here.
    /// </summary>
    internal class FakeSession : ISession
    {
        /// <summary>
        /// The identifier also serves as DeviceId and DeviceNetworkId.
        /// </summary>
        public FakeSession(FakeDevice device, ISidDocument sidDocument, string identifier = "device-1")
        {
            Device = device;
            SidDocument = sidDocument;
            Identifier = identifier;
        }

        public FakeDevice Device { get; }
        public ISecurity Security { get; set; }
        public bool IsConnected { get; set; } = true;
        public ISidDocument SidDocument { get; set; }
        public string Identifier { get; }

        public event Action<ISession> IdentifyingDevice;
        public event Action<ISession> SidRequested;
        public event SessionConnectedDelegate Connected;
        public event Action<ISession> Reconnecting;
        public event Action<ISession> Disposed;
        public event Action<ISession> Aborted;
        public event Action<ISession> DeviceIdentityChanged;
        public event SessionCredentialsRequiredDelegate CredentialsRequested;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The link drops (with the requests in flight, and the log-in) and comes back.
        /// </summary>
        public void Reconnect()
        {
            // Pending replies are dropped first, so no callback of an in-flight request can run
            // after the reconnect.
            Device.DropReplies();
            // The device forgets its log-in; after the reconnect, access needs a new Password
            // write.
            Device.Memory["Level"] = "0";
            IsConnected = false;
            // Reconnecting handlers see IsConnected false, while Connected handlers see it true
            // again.
            Reconnecting?.Invoke(this);
            IsConnected = true;
            Connected?.Invoke(this, true);
        }

        /// <summary>
        /// With no Security object every level counts as authorized, so the caches'
        /// IsReadRestricted and IsWriteRestricted are false.
        /// </summary>
        public bool AuthorizedAt(int level) => Security == null || Security.AuthorizedAt(level);
        public bool IsLoggedIn => Security != null && Security.IsLoggedIn;
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// The flags are set before Disposed is raised, so handlers already see the session
        /// disposed and disconnected.
        /// </summary>
        public void Dispose() { IsDisposed = true; IsConnected = false; Disposed?.Invoke(this); }
        /// <summary>
        /// Fixed at Connected, independent of IsConnected and IsDisposed.
        /// </summary>
        public Status Status => Status.Connected;
        public string DeviceId => Identifier;
        public string DeviceNetworkId => Identifier;
        /// <summary>
        /// Taken from the SID document, so SidDocument must be set before this is read.
        /// </summary>
        public ApplicationIdentifier ApplicationId => SidDocument.Identifier;
        public ISynchronizeInvoke SynchronizingObject => null;
        public string CommunicationStatistics => string.Empty;
        public bool SupportsSaveValues => false;
        public bool SupportsLockIO => false;
        public bool SupportsSecurity => Security != null;
        /// <summary>
        /// Returns false without calling failed.
        /// </summary>
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed) => false;
        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed) => throw new NotSupportedException();
        /// <summary>
        /// Reset and GetRunStatus call their callback at once, on the caller's thread.
        /// </summary>
        public void Reset(Action<SessionRequestResult> resetFinished) => resetFinished(SessionRequestResult.NotSupported);
        public void GetRunStatus(GetRunStatusResult getRunStatusFinished) => getRunStatusFinished(SessionRequestResult.NotSupported, false);
        public void CreateSecurity() => throw new NotSupportedException();
        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed) => throw new NotSupportedException();
    }

    /// <summary>
    /// A scalar read from and written to the device's memory.
    /// </summary>
    internal class FakeValueCache : BasicParameterValueCache
    {
        /// <summary>
        /// Kept for Clone and for the name used against the device's memory.
        /// </summary>
        private readonly ParameterDescriptor _descriptor;
        /// <summary>
        /// True from BeginWrite until the reply runs or AbortWrite clears it.
        /// </summary>
        private bool _writing;

        public FakeValueCache(ISession session, ParameterDescriptor descriptor) : base(session, descriptor)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// The cast throws for any session that is not a FakeSession;
        /// FakeParameterBuilder.IsCompatibleWithSession accepts only that type.
        /// </summary>
        private FakeDevice Device => ((FakeSession)Session).Device;

        /// <summary>
        /// The clone starts with _writing false, whatever this cache's state is.
        /// </summary>
        public override IBasicParameterValueCache Clone() => new FakeValueCache(Session, _descriptor);
        public override bool IsWriting => _writing;
        /// <summary>
        /// Nothing is cancelled, so a queued read still runs and reports when replied.
        /// </summary>
        public override void AbortReadRequest() { }
        /// <summary>
        /// A queued write reply sees _writing false and returns without writing or calling
        /// WriteOperationFinished.
        /// </summary>
        protected override void AbortWrite() => _writing = false;

        public override void UpdateValue(int priority)
        {
            // Memory is read when the reply runs, not when it is requested. A value set between
            // the request and Reply is therefore what gets read.
            Device.Send(() =>
            {
                string value = Device.Read(_descriptor.Name);
                // A missing name is reported as a failed read with no value.
                ReadValueFinished(value != null, value == null ? null : new TextValue(value));
            });
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            // Set before Send, because with Deferred false the reply, which clears it, runs inside
            // Send.
            _writing = true;
            // Recorded even when null, so tests can pass it back to write under the running
            // write's lock.
            Device.LastWriteLock = writeLock;
            Device.Send(() =>
            {
                if (!_writing) return;
                _writing = false;
                Device.Write(_descriptor.Name, value.AsString());
                // The fake reports success for every write that was not aborted.
                WriteOperationFinished(true, value);
            });
        }
    }

    /// <summary>
    /// An array in device units, read and written as a whole in the device's memory.
    /// </summary>
    internal class FakeArrayCache : IArrayParameterValueCache
    {
        /// <summary>
        /// Supplies the name used against memory and the security levels for the restriction
        /// checks.
        /// </summary>
        private readonly ParameterDescriptor _descriptor;
        private bool _writing;

        public FakeArrayCache(ISession session, ParameterDescriptor descriptor)
        {
            Session = session;
            _descriptor = descriptor;
        }

        /// <summary>
        /// Raised after every read reply, including one that found no value, and after every write.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;
        public ISession Session { get; set; }
        public DateTime ValueUpdatedTime { get; set; }
        public TextValue TextValue { get; set; }
        public bool IsValued => TextValue != null;
        /// <summary>
        /// True from WriteValues until its reply runs or AbortWriteRequest clears it.
        /// </summary>
        public bool IsWriting => _writing;
        public bool HasChanges { get; private set; }
        public bool IsMultiParameterArray => false;
        /// <summary>
        /// Both restrictions ask the session's AuthorizedAt with the descriptor's levels, so they
        /// change as soon as the log-in changes.
        /// </summary>
        public bool IsReadRestricted => !Session.AuthorizedAt(_descriptor.ReadSecurityLevel);
        public bool IsWriteRestricted => !Session.AuthorizedAt(_descriptor.WriteSecurityLevel);
        private FakeDevice Device => ((FakeSession)Session).Device;

        /// <summary>
        /// Indexes the whole array last read or written.
        /// </summary>
        public TextValue GetElementValue(uint index) => TextValue[index];
        public void BeUnvalued() => TextValue = null;
        public void AbortReadRequest() { }
        public void AbortWriteRequest() => _writing = false;
        /// <summary>
        /// Changed is raised even when HasChanges was already false.
        /// </summary>
        public void ClearChanges() { HasChanges = false; Changed?.Invoke(); }
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) => ValueUpdated += valueUpdated;
        /// <summary>
        /// 250 is the default priority; neither overload uses the priority.
        /// </summary>
        public void UpdateValue() => UpdateValue(250);

        public void UpdateValue(int priority)
        {
            Device.Send(() =>
            {
                string value = Device.Read(_descriptor.Name);
                // A missing name leaves the array unvalued, but ValueUpdated is still raised.
                TextValue = value == null ? null : TextValue.FromSpaceDelimited(value);
                ValueUpdated?.Invoke(this);
            });
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Set before Send, because with Deferred false the reply runs inside Send.
            _writing = true;
            Device.Send(() =>
            {
                if (!_writing) return;
                _writing = false;
                // The array is taken from the device at reply time, not from this cache. The name
                // must already be in Memory, or the indexer throws KeyNotFoundException.
                string[] values = Device.Memory[_descriptor.Name.DisplayName].Split(' ');
                // Overwrites the elements from beginIndex on. For example, "0 50 100" with
                // beginIndex 1 and new values 120 and 150 becomes "0 120 150".
                for (int i = 0; i < newValues.Length; i++) values[beginIndex + i] = newValues[i].AsString();
                // The whole array goes to Write as one string, so Writes logs one entry per call.
                Device.Write(_descriptor.Name, string.Join(" ", values));
                TextValue = TextValue.FromSpaceDelimited(string.Join(" ", values));
                // The order is: value, HasChanges, Changed, writeFinished, then ValueUpdated.
                // Listeners of ValueUpdated therefore run after the write is reported finished.
                HasChanges = true;
                Changed?.Invoke();
                writeFinished(true);
                ValueUpdated?.Invoke(this);
            });
        }

        /// <summary>
        /// Behaves exactly like WriteValues.
        /// </summary>
        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
            => WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
    }

    /// <summary>
    /// Builds the library's BasicParameter and ArrayParameter over the fake caches, so the engine's
    /// own rules run against the fake device. Every other parameter kind throws
    /// NotSupportedException.
    /// </summary>
    internal class FakeParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new BasicParameter(new FakeValueCache(session, descriptor), descriptor, paramDocument);

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new ArrayParameter(new FakeArrayCache(session, descriptor), descriptor, paramDocument);

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session) => throw new NotSupportedException();
        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument) => throw new NotSupportedException();
        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) => throw new NotSupportedException();
        public bool IsCompatibleWithSession(ISession session) => session is FakeSession;
    }

    /// <summary>
    /// A network of fake sessions; its devices get the Servlink DA security their SID names.
    /// </summary>
    internal class FakeNetwork : NetworkBase
    {
        /// <summary>
        /// The synchronizing object is passed to the base and later used for polling groups and
        /// DASecurity.
        /// </summary>
        public FakeNetwork(ISynchronizeInvoke synchronizingObject)
            : base(synchronizingObject, new DocumentBuilder(), null)
        {
        }

        /// <summary>
        /// Exposes the base's AddSession, since Connect does not discover sessions.
        /// </summary>
        public void Add(FakeSession session) => AddSession(session);
        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed) => throw new NotSupportedException();
        public override INetworkProperties Properties => null;
        /// <summary>
        /// Polling groups share the network's synchronizing object; with a SyncQueue their
        /// callbacks run only inside Pump.
        /// </summary>
        public override IParameterPollingGroup CreatePollingGroup() => new ParameterPollingGroup(SynchronizingObject);
        public override IApplicationProtocolFactory ApplicationProtocolFactory => null;

        protected override ISecurity CreateSecurity(ISession session)
        {
            var security = new DASecurity(session, SynchronizingObject);
            ((FakeSession)session).Security = security;
            return security;
        }

        private class DocumentBuilder : IParameterDocumentBuilder
        {
            /// <summary>
            /// Each document gets the map's tool device, the fake builder and a new ChangeStatus.
            /// </summary>
            public IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap map)
                => new ParameterDocument(map.ToolDevice, session, new FakeParameterBuilder(), null, null, new ChangeStatus());
        }
    }

    /// <summary>
    /// Runs the timer callbacks of polling groups on the test's thread, when Pump is called.
    /// </summary>
    internal class SyncQueue : ISynchronizeInvoke
    {
        /// <summary>
        /// A concurrent queue, since BeginInvoke may be called from timer threads while the test
        /// thread drains it.
        /// </summary>
        private readonly ConcurrentQueue<Action> _calls = new ConcurrentQueue<Action>();

        /// <summary>
        /// Always true, so callers marshal through BeginInvoke or Invoke instead of calling
        /// directly.
        /// </summary>
        public bool InvokeRequired => true;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            // Arguments are captured now, and the call runs later on whichever thread calls Pump.
            _calls.Enqueue(() => method.DynamicInvoke(args));
            return null;
        }

        public object EndInvoke(IAsyncResult result) => null;
        /// <summary>
        /// Unlike BeginInvoke, this runs at once on the caller's thread without queueing.
        /// </summary>
        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);

        /// <summary>
        /// Runs queued calls and the device's replies (if a device is given) until done holds;
        /// fails after the seconds.
        /// </summary>
        public void Pump(FakeDevice device, Func<bool> done, int seconds = 2)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // done is checked before each round, so Pump returns at once if it already holds.
            while (!done())
            {
                // Fails the test once the clock reaches the deadline set above.
                Assert.Less(DateTime.Now, end, "Timed out");
                Action call;
                while (_calls.TryDequeue(out call)) call();
                // One Reply per round runs only the replies pending at that moment; replies they
                // cause run in later rounds.
                device?.Reply();
                // A short pause lets timer threads enqueue calls before the next round.
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>
    /// Imported with "using static", so the tests call OpenDocument, Read and Name unqualified.
    /// </summary>
    internal static class Engine
    {
        internal static SidDocument OpenSid() =>
            new SidDocument(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(System.IO.Path.Combine(TestContext.CurrentContext.TestDirectory, "DataAccess", "Data", "Engine.sid"))));

        /// <summary>
        /// A document over a fresh device holding the SID's initial values.
        /// </summary>
        internal static ParameterDocument OpenDocument(out FakeDevice device, IChangeStatus changeStatus = null)
        {
            SidDocument sid = OpenSid();
            device = new FakeDevice();
            // Cast<object> lets the two dictionaries' values be concatenated; OfType then keeps
            // only ParameterDescriptor instances.
            foreach (ParameterDescriptor descriptor in sid.ParameterDescriptors.Values.Cast<object>().Concat(sid.ArrayDescriptors.Values.Cast<object>()).OfType<ParameterDescriptor>())
            {
                // A descriptor with no initial value leaves no entry, so reading it gives null.
                if (descriptor.InitialValue != null) device.Memory[descriptor.Name.DisplayName] = descriptor.InitialValue.AsString();
            }
            // Set last, so it wins over any initial value in the SID.
            device.Memory["Pump.Pressure"] = "250";
            // The document has no tool device and uses the given change status, or a new one.
            return new ParameterDocument(null, new FakeSession(device, sid), new FakeParameterBuilder(), null, null, changeStatus ?? new ChangeStatus());
        }

        /// <summary>
        /// The parameter, read once and kept valued by a listener.
        /// </summary>
        internal static T Read<T>(T parameter) where T : IUpdateValue
        {
            // The handler is never removed, so the listener stays as long as the parameter does.
            parameter.ValueUpdated += p => { };
            // With Deferred false the value has arrived when Read returns; with Deferred true it
            // waits for Reply.
            parameter.UpdateValue();
            return parameter;
        }

        internal static ParameterName Name(string name) => new ParameterName(name);
    }
}
