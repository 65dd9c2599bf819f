using System;
using System.Text;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// One request: its command, the arguments written into Arguments, and what to do with the
    /// reply. A connection sends it and hands it the reply, or a reply of status NoAnswer when
    /// the device did not answer.
    /// </summary>
    public class Message
    {
        public Message(Command command, Action<Reply> replied)
        {
            Command = command;
            Replied = replied;
            Arguments = new MemoryDataStream(false, true);
        }

        public Command Command { get; private set; }

        public Action<Reply> Replied { get; set; }

        public MemoryDataStream Arguments { get; private set; }

        /// <summary>
        /// Time to wait for each answer; programming commands take longer than the others.
        /// </summary>
        public int TimeoutMilliseconds { get; set; } = 1000;

        /// <summary>
        /// Sends after a missed answer before the link counts as lost.
        /// </summary>
        public int Attempts { get; set; } = 3;

        public byte[] Encode(byte sequence)
        {
            byte[] arguments = Arguments.EncodedData;
            byte[] payload = new byte[arguments.Length + 2];
            payload[0] = sequence;
            payload[1] = (byte)Command;
            Array.Copy(arguments, 0, payload, 2, arguments.Length);
            return payload;
        }

        public void Finish(Reply reply)
        {
            Replied?.Invoke(reply);
        }

        public static void WriteText(DataStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            stream.WriteUInt8((byte)bytes.Length);
            stream.WriteBytes(bytes);
        }
    }

    /// <summary>
    /// A device's answer: its status and, when Ok, the results to read from Data.
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// Not sent by devices: the status of a request the device did not answer.
        /// </summary>
        public const ReplyStatus NoAnswer = (ReplyStatus)0xFF;

        public Reply(ReplyStatus status, byte[] results)
        {
            Status = status;
            Data = new MemoryDataStream(results ?? new byte[0], false, true);
        }

        public ReplyStatus Status { get; private set; }

        public bool DidSucceed => Status == ReplyStatus.Ok;

        public MemoryDataStream Data { get; private set; }

        /// <summary>
        /// The results left from the current position on.
        /// </summary>
        public byte[] RemainingBytes => Data.ReadBytes((int)(Data.Length - Data.Position));

        public string ReadText()
        {
            return Encoding.UTF8.GetString(Data.ReadBytes(Data.ReadUInt8()));
        }

        /// <summary>
        /// For messages to the user and traces.
        /// </summary>
        public string Describe()
        {
            switch (Status)
            {
                case ReplyStatus.Ok: return "Succeeded";
                case NoAnswer: return "The device did not answer";
                case ReplyStatus.OutOfRange: return "The device has no such address";
                case ReplyStatus.ReadOnly: return "The item is read only";
                case ReplyStatus.Denied: return "The device refused the password";
                case ReplyStatus.NotSupported: return "The device does not support the request";
                default: return "The device refused the request (" + Status + ")";
            }
        }
    }
}
