using System;
using System.Collections.Generic;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Frames payloads for the wire (see <see cref="Command"/>) and finds them again in the bytes
    /// received. A damaged frame is dropped and the search goes on after its start byte, so a
    /// serial line recovers from noise.
    /// </summary>
    public class Frame
    {
        public const byte Start = 0xA5;
        public const int MaximumPayload = 1024;

        private readonly List<byte> _received = new List<byte>();

        public static byte[] Encode(byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 4];
            frame[0] = Start;
            frame[1] = (byte)(payload.Length >> 8);
            frame[2] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 3, payload.Length);
            frame[frame.Length - 1] = Checksum(payload, 0, payload.Length);
            return frame;
        }

        /// <summary>
        /// Takes received bytes and returns the payloads of the frames they complete.
        /// </summary>
        public List<byte[]> Add(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _received.Add(data[i]);
            }
            var payloads = new List<byte[]>();
            while (true)
            {
                int start = _received.IndexOf(Start);
                if (start < 0)
                {
                    _received.Clear();
                    return payloads;
                }
                _received.RemoveRange(0, start);
                if (_received.Count < 3)
                {
                    return payloads;
                }
                int length = (_received[1] << 8) | _received[2];
                if (length > MaximumPayload)
                {
                    _received.RemoveAt(0);
                    continue;
                }
                if (_received.Count < length + 4)
                {
                    return payloads;
                }
                byte[] payload = _received.GetRange(3, length).ToArray();
                if (Checksum(payload, 0, length) != _received[length + 3])
                {
                    _received.RemoveAt(0);
                    continue;
                }
                _received.RemoveRange(0, length + 4);
                payloads.Add(payload);
            }
        }

        private static byte Checksum(byte[] bytes, int offset, int count)
        {
            int sum = 0;
            for (int i = offset; i < offset + count; i++)
            {
                sum += bytes[i];
            }
            return (byte)sum;
        }
    }
}
