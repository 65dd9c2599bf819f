/*
 * Checks that a TransportChannelBuilder reports the identifier string of the device it was built
 * for. Before each test, SetUp fakes TransportChannel and swaps that fake in for every later
 * instance. It then builds the builder with a host/port identifier and an inline synchronizer, so
 * the constructor runs without a real network channel. The single test compares the builder's
 * Identifer with the identifier's ToString result.
 */
using System;
using System.ComponentModel;
using NUnit.Framework;
using TypeMock.ArrangeActAssert;
using Obtanix.Tcp.NetworkProperties;

namespace Obtanix.Xcp.Tcp
{
    [Isolated]
    [TestFixture]
    public class TransportChannelBuilderTest
    {
        private readonly ISynchronizeInvoke _synchronizeObject = new SynchronizingObject();

        #region Setup/Teardown/Test

        private const int ExpectedPort = 123;
        private const string ExpectedHostName = "HostName";
        private TransportChannelBuilder _channelBuiler;
        private TransportChannel _channel;
        private DeviceIdentifier _expectedDeviceIdentifier = new DeviceIdentifier(ExpectedHostName, ExpectedPort);

        #region SynchronizingObject - Mock class

        private class SynchronizingObject : ISynchronizeInvoke
        {
            #region ISynchronizeInvoke Members

            public Object EndInvoke(IAsyncResult result)
            {
                return null;
            }

            /// <summary>
            /// Returns null without calling the delegate, unlike BeginInvoke.
            /// </summary>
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
            _channel = Isolate.Fake.Instance<TransportChannel>();
            // This must come before the builder is constructed, so that any TransportChannel it
            // creates is the fake.
            Isolate.Swap.AllInstances<TransportChannel>().With(_channel);
            _channelBuiler = new TransportChannelBuilder(_expectedDeviceIdentifier, _synchronizeObject);
        }
        
        [TearDown]
        public void TearDown()
        {
            _channelBuiler = null;
        }

        [Test]
        public void TestConstructor()
        {
            Assert.AreEqual(_expectedDeviceIdentifier.ToString(), _channelBuiler.Identifer, "Identifier was incorrect");
        }

        #endregion
    }
}
