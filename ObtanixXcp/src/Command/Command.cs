/*
 * Base type for XCP commands that an operation sends and awaits a reply to. WriteRequestTo encodes
 * the request as one command-code byte followed by whatever WriteRequestArguments adds. A subclass
 * overrides that method to add arguments and ReadReplyArguments to parse its reply. It can also
 * override MaxResponseTime, CanHandleError or IsSynchronizing to change how XcpOperation times,
 * retries and resynchronizes it. The reply-side state is FinishedReading, which only the base
 * ReadReplyArguments sets.
 */
using System;
using Obtanix.Utility;
using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    internal abstract class Command
    {
        public const int XcpPacketByteCount = 8;
        private readonly CommandId _identifier;

        public Command(CommandId commandId, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
        {
            _identifier = commandId;
            XcpAppProtocolConfiguration = xcpApplicationProtocolConfiguration;
        }

        protected XcpApplicationProtocolConfiguration XcpAppProtocolConfiguration { get; private set; }

        public void WriteRequestTo(DataStream outStream)
        {
            // The command code is always the first request byte, e.g. 0xD0 for Program.
            outStream.WriteUInt8((byte)_identifier);
            WriteRequestArguments(outStream);
        }

        protected virtual void WriteRequestArguments(DataStream outStream)
        {}

        /// <summary>
        /// Overrides must call this base method after reading their arguments, as ProgramStart
        /// does; otherwise FinishedReading stays false and XcpOperation keeps restarting its
        /// response timer, waiting for more reply packets.
        /// </summary>
        public virtual void ReadReplyArguments(ITransportChannel transportChannel, DataStream responseData)
        {
            FinishedReading = true;
        }

        public bool FinishedReading { get; private set; }

        /// <summary>
        /// XcpOperation uses this as the response timer interval; Program and ProgramStart replace
        /// it with their own configured times.
        /// </summary>
        public virtual System.TimeSpan MaxResponseTime
        {
            get { return XcpAppProtocolConfiguration.MaxResponseTime; }
        }

        /// <summary>
        /// Returning true makes XcpOperation treat the error like a successful reply instead of
        /// failing the operation; by default no error is handled.
        /// </summary>
        public virtual bool CanHandleError(ErrorCode errorCode, DataStream errorInformation)
        {
            return false;
        }

        /// <summary>
        /// When true, a response timeout skips sending Synch and calls the operation's
        /// ContinueAfterTimeOut directly.
        /// </summary>
        public virtual bool IsSynchronizing
        {
            get { return false; }
        }

        /// <summary>
        /// Command codes written as the first request byte, grouped by the comments into standard,
        /// calibration, paging, data acquisition and programming commands.
        /// </summary>
        public enum CommandId : byte
        {
            Connect = 0xFF,
            Disconnect = 0xFE,
            GetStatus = 0xFD,
            Synch = 0xFC,
            GetCommModeInfo = 0xFB,
            GetId = 0xFA,
            SetRequest = 0xF9,
            GetSeed = 0xF8,
            Unlock = 0xF7,
            SetMta = 0xF6,
            Upload = 0xF5,
            ShortUpload = 0xF4,
            BuildChecksum = 0xF3,
            TransportLayerCmd = 0xF2,
            UserCmd = 0xF1,

            //CAL

            Download = 0xF0,
            DownloadNext = 0xEF,
            DownloadMax = 0xEE,
            ShortDownload = 0xED,
            ModifyBits = 0xEC,

            //PAG

            SetCalPage = 0xEB,
            GetCalPage = 0xEA,
            GetPagProcessorInfo = 0xE9,
            GetSegmentInfo = 0xE8,
            GetPageInfo = 0xE7,
            SetSegmentMode = 0xE6,
            GetSegmentMode = 0xE5,
            CopyCalPage = 0xE4,

            //DAQ

            ClearDaqList = 0xE3,
            SetDaqPtr = 0xE2,
            WriteDaq = 0xE1,
            SetDaqListMode = 0xE0,
            GetDaqListMode = 0xDF,
            StartStopDaqList = 0xDE,
            StartStopSynch = 0xDD,
            GetDaqClock = 0xDC,
            ReadDaq = 0xDB,
            GetDaqProcessorInfo = 0xDA,
            GetDaqResolutionInfo = 0xD9,
            GetDaqListInfo = 0xD8,
            GetDaqEventInfo = 0xD7,
            FreeDaq = 0xD6,
            AllocDaq = 0xD5,
            AllocOdt = 0xD4,
            AllocOdtEntry = 0xD3,
                    
            //PGM

            ProgramStart = 0xD2,
            ProgramClear = 0xD1,
            Program = 0xD0,
            ProgramReset = 0xCF,
            GetPgmProcessorInfo = 0xCE,
            GetSectorInfo = 0xCD,
            ProgramPrepare = 0xCC,
            ProgramFormat = 0xCB,
            ProgramNext = 0xCA,
            ProgramMax = 0xC9,
            ProgramVerify = 0xC8
        }
    }
}
