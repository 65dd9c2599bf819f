using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// XCP PROGRAM_START Command Class
    /// </summary>
    internal class ProgramStart : Command
    {
        private byte _commModePgm;

        public ProgramStart(XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
            : base(CommandId.ProgramStart, xcpApplicationProtocolConfiguration)
        { }

        public override TimeSpan MaxResponseTime
        {
            // Programming start may take longer than ordinary commands, so it has its own timeout.
            get { return XcpAppProtocolConfiguration.MaxProgramStartTime; }
        }

        /// <summary>
        /// Command Transfer Object size in bytes.
        /// </summary>
        public Int32 MaximumCommandTransferObjectSize { get; private set; }

        /// <summary>
        /// Represents whether or not the device supports block transfer mode programming.
        /// </summary>
        public Boolean BlockTransferSupported
        {
            // Bit 0 of the programming communication mode flags block transfer support.
            get { return ((_commModePgm & (byte)CommModePgm.MasterBlockMode) != 0); }
        }

        /// <summary>
        /// Maximum amount of blocks that can be programmed before a response this this command is expected
        /// </summary>
        public Int32 MaximumBlockSize { get; private set; }

        /// <summary>
        /// The time, in 100 microsecond increments, that needs to pass between two Program commands
        /// </summary>
        public TimeSpan MinimumSeperationTime { get; private set; }

        public override void ReadReplyArguments(ITransportChannel transportChannel, DataStream argStream)
        {
            // Field order must match the reply layout exactly; the reserved bytes are consumed to
            // keep later reads aligned.
            argStream.ReadUInt8(); // RESERVED
            _commModePgm = argStream.ReadUInt8();
            MaximumCommandTransferObjectSize = argStream.ReadUInt8();
            MaximumBlockSize = argStream.ReadUInt8();
            MinimumSeperationTime = TimeSpanFromHundredsOfMicroseconds(argStream.ReadUInt8());
            argStream.ReadUInt8(); // reserved
            base.ReadReplyArguments(transportChannel, argStream);
        }

        private static TimeSpan TimeSpanFromHundredsOfMicroseconds(byte hundredsOfMicroseconds)
        {
            // One tick is 100 ns, so each unit is 1000 ticks; for example 5 gives 5000 ticks, 0.5
            // ms.
            return TimeSpan.FromTicks(10 * 1000 * hundredsOfMicroseconds / 10);
        }
    }
}
