using System;
using System.IO;
using System.Linq;

namespace Obtanix.Can.Kvaser
{
    /// <summary>
    /// A channel of a Kvaser CAN adapter, through the adapter's driver. The driver tells of
    /// received frames by a window message to the channel's KvaserNotifyControl, which is made on
    /// the thread that makes the channel; there the frames are read and FrameReceived raised.
    /// With AutoDetection the channel goes on the bus at each rate in turn until a frame is
    /// received, taking the next one each time a frame it sent finds no node to acknowledge it.
    /// </summary>
    public class KvaserChannel : ICanChannel
    {
        private static readonly BaudRateMode[] DetectedRates =
            { BaudRateMode.Baud_125KBit, BaudRateMode.Baud_250KBit, BaudRateMode.Baud_500KBit, BaudRateMode.Baud_1000KBit };

        private readonly IKvaserDriver _driver;
        private readonly int _channel;
        private readonly KvaserNotifyControl _notifyControl = new KvaserNotifyControl();
        private int _handle = -1;
        private BaudRateMode[] _rates;
        private int _rate;
        private bool _rateDetected;

        public event Action<CanIdentifier, byte[]> FrameReceived;

        public KvaserChannel(IKvaserDriver driver, int channel)
        {
            _driver = driver;
            _channel = channel;
            Name = driver.GetChannelName(channel);
            _notifyControl.CreateControl();
            _notifyControl.MessageReceived += NotifyReceived;
        }

        /// <summary>
        /// Every channel the driver has.
        /// </summary>
        public static ICanChannel[] CreateChannels(IKvaserDriver driver)
        {
            return Enumerable.Range(0, driver.ChannelCount).Select(channel => (ICanChannel)new KvaserChannel(driver, channel)).ToArray();
        }

        public string Name { get; private set; }

        public bool IsOpen
        {
            get { return _handle >= 0; }
        }

        public void Open(BaudRateMode baudRate)
        {
            Close();
            _rateDetected = baudRate != BaudRateMode.AutoDetection;
            _rates = _rateDetected ? new[] { baudRate } : DetectedRates;
            _rate = 0;
            int handle = _driver.OpenChannel(_channel);
            try
            {
                _driver.SetNotify(handle, _notifyControl.Handle, KvaserNotifyEvents.Receive | KvaserNotifyEvents.Error);
                GoOnBus(handle);
            }
            catch
            {
                _driver.Close(handle);
                throw;
            }
            _handle = handle;
        }

        public void Write(CanIdentifier identifier, byte[] data)
        {
            if (!IsOpen)
                throw new IOException(Name + " is not on the bus.");
            _driver.Write(_handle, identifier.Value, data, identifier.IsExtended ? KvaserMessageFlags.Extended : KvaserMessageFlags.Standard);
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            int handle = _handle;
            _handle = -1;
            _driver.BusOff(handle);
            _driver.Close(handle);
        }

        public void Dispose()
        {
            Close();
            _notifyControl.MessageReceived -= NotifyReceived;
            _notifyControl.Dispose();
        }

        private void GoOnBus(int handle)
        {
            _driver.SetBusParameters(handle, (int)_rates[_rate]);
            _driver.BusOn(handle);
        }

        /// <summary>
        /// Reads every frame the driver holds; a notice for a handle closed since is ignored.
        /// </summary>
        private void NotifyReceived(KvaserNotifyControl sender, int handle)
        {
            uint identifier;
            byte[] data;
            KvaserMessageFlags flags;
            while (handle == _handle && _driver.Read(handle, out identifier, out data, out flags))
            {
                if ((flags & KvaserMessageFlags.ErrorFrame) != 0)
                {
                    if (!_rateDetected)
                    {
                        _driver.BusOff(handle);
                        _rate = (_rate + 1) % _rates.Length;
                        GoOnBus(handle);
                    }
                    continue;
                }

                _rateDetected = true;
                FrameReceived?.Invoke(new CanIdentifier(identifier, (flags & KvaserMessageFlags.Extended) != 0), data);
            }
        }
    }
}
