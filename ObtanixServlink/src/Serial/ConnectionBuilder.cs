/*
 * Builds a connection on a serial port: Build picks the list of rates and schedules Open on the
 * synchronizing object. Open opens the line at one rate and, when there are several rates, sends
 * Identify to probe it, moving on to the next rate when there is no answer. A build counter is
 * shared by Build, Abort and Open's callbacks, so any step of an older or aborted build returns
 * without reporting.
 */
using System;
using System.ComponentModel;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Opens a serial line to a Servlink device through the shared serial host, at the network's
    /// baud rate; to detect the rate, it asks the device to identify itself at each rate in turn,
    /// fastest first, and keeps the first it answers at.
    /// </summary>
    public class ConnectionBuilder : IConnectionBuilder
    {
        /// <summary>
        /// Open walks this array by index, so the first rate that answers wins; for example, a
        /// device at 38400 costs two missed probes, at 115200 and 57600, before it is found.
        /// </summary>
        private static readonly BaudRateMode[] DetectedRates =
            { BaudRateMode.Baud_115200, BaudRateMode.Baud_57600, BaudRateMode.Baud_38400, BaudRateMode.Baud_19200, BaudRateMode.Baud_9600 };

        private const int DetectionMilliseconds = 300;

        private readonly SharedSerialClient _sharedSerialClient;
        private readonly string _portName;
        private readonly BaudRateMode _baudRateMode;
        /// <summary>
        /// Number of the latest build; Build and Abort both raise it, and each scheduled step
        /// compares the number it captured against it.
        /// </summary>
        private int _build;

        public ConnectionBuilder(SharedSerialClient sharedSerialClient, string portName, BaudRateMode baudRateMode)
        {
            _sharedSerialClient = sharedSerialClient;
            _portName = portName;
            _baudRateMode = baudRateMode;
        }

        public string Identifier => _portName;

        public ISynchronizeInvoke SynchronizingObject => _sharedSerialClient.SynchronizingObject;

        public void Build(Action<Connection> built, Action<Exception> failed)
        {
            int build = ++_build;
            BaudRateMode[] rates = _baudRateMode == BaudRateMode.AutoDetection ? DetectedRates : new[] { _baudRateMode };
            SynchronizingObject.BeginInvoke(new Action(() => Open(build, rates, 0, built, failed)), null);
        }

        public void Abort()
        {
            _build++;
        }

        private void Open(int build, BaudRateMode[] rates, int rate, Action<Connection> built, Action<Exception> failed)
        {
            if (build != _build)
            {
                return;
            }
            Connection connection;
            try
            {
                connection = new Connection(_sharedSerialClient.Open(_portName, (int)rates[rate]), SynchronizingObject);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is InvalidOperationException)
            {
                failed(exception);
                return;
            }
            // A fixed rate is not probed: the connection is handed over without knowing whether a
            // device answers at all.
            if (rates.Length == 1)
            {
                built(connection);
                return;
            }
            var identify = new Message(Command.Identify, reply =>
            {
                // Any answer, even an error status, proves the rate; only NoAnswer moves on to the
                // next one.
                if (build == _build && reply.Status != Reply.NoAnswer)
                {
                    built(connection);
                    return;
                }
                connection.Dispose();
                if (build != _build)
                {
                    return;
                }
                if (rate + 1 < rates.Length)
                {
                    Open(build, rates, rate + 1, built, failed);
                }
                else
                {
                    failed(new IOException("No device answers on " + _portName + "."));
                }
            });
            // One short try per rate bounds detection: with no device on the port, five rates wait
            // about 5 × 300 = 1500 ms for answers before failing.
            identify.TimeoutMilliseconds = DetectionMilliseconds;
            identify.Attempts = 1;
            connection.Execute(identify, (int)Priority.Highest);
        }
    }
}
