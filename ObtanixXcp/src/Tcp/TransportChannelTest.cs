/*
 * Tests a real TransportChannel built from a host/port device identifier and an inline
 * synchronizer. SetUp creates a fresh channel before each test. The constructor test compares the
 * channel's Identifer with the identifier's ToString result. A helper builds an in-memory stream
 * that holds four fixed values and is rewound to its start.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Timers;
using NUnit.Framework;
using TypeMock.ArrangeActAssert;
using Timer = System.Timers.Timer;
using Obtanix.Tcp.NetworkProperties;
using Obtanix.Utility;

namespace Obtanix.Xcp.Tcp
{
    [TestFixture]
    [Isolated]
    public class TransportChannelTest
    {
        private readonly ISynchronizeInvoke _synchronizeObject = new SynchronizingObject();

        #region Setup/Teardown/Test

        private const int ExpectedPort = 123;
        private const string ExpectedHostName = "HostName";
        private TransportChannel _transportChannel;
        private Timer _connectionTimer;
        private ElapsedEventHandler _connectionTimerElapsed;
        private Socket _socket;
        private NetworkStream _networkStream;
        private AsyncCallback _socketConnected;
        private DeviceIdentifier _expectedDeviceIdentifier = new DeviceIdentifier(ExpectedHostName, ExpectedPort);

        #region SynchronizingObject - Mock class

        /// <summary>
        /// Same inline synchronizer as in the builder test. BeginInvoke calls the delegate
        /// synchronously with the given arguments and returns null, so there is no async result for
        /// EndInvoke to wait on. Invoke does not run the delegate at all.
        /// </summary>
        private class SynchronizingObject : ISynchronizeInvoke
        {
            #region ISynchronizeInvoke Members

            public Object EndInvoke(IAsyncResult result)
            {
                return null;
            }

            public Object Invoke(Delegate method, object[] args)
            {
                return null;
            }

            public bool InvokeRequired
            {
                get { return false; }
            }

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                method.DynamicInvoke(args);
                return null;
            }

            #endregion
        }

        #endregion

        [SetUp]
        public void SetUp()
        {
            // Building a new channel for each test keeps state from one test out of the next.
            _transportChannel = new TransportChannel(_expectedDeviceIdentifier, _synchronizeObject);
        }

        [TearDown]
        public void TearDown()
        {
            _networkStream = null;
            _connectionTimer = null;
        }

        [Test]
        public void TestConstructor()
        {
            Assert.AreEqual(_expectedDeviceIdentifier.ToString(), _transportChannel.Identifer, "Identifier was incorrect");
        }

        #endregion


        #region Helper Mehods

        /// <summary>
        /// Writes 2 and 0 with WriteUInt16, then 1 and 1 with WriteInt8, in that order. It then
        /// rewinds Position to 0, so a reader gets 2, 0, 1, 1 from the start.
        /// </summary>
        private MemoryDataStream CreateMemoryStream()
        {
            MemoryDataStream memoryStream = new MemoryDataStream(true, false);
            memoryStream.WriteUInt16(2);
            memoryStream.WriteUInt16(0);
            memoryStream.WriteInt8((sbyte)1);
            memoryStream.WriteInt8((sbyte)1);
            // Without this reset, reads would begin after the last written value instead of at the
            // first.
            memoryStream.Position = 0;
            return memoryStream;
        }
		
		#endregion
    }
}
