/*
 * A request-reply exchange over DataStream: it writes the request and reads the reply, raises
 * Finished, and exposes abort, size and success state.
 */
using Obtanix.Utility;


namespace Obtanix.DataAccess
{
    public interface IMessageExchange
    {
        void ReadReplyFrom(DataStream inStream);
        void WriteRequestTo(DataStream outStream);

        event MessageExchangedFinishedDelegate Finished;
        bool Aborted { get; }
        void Abort();
        bool IsLarge { get; }
        bool IsFinished { get; }
        bool DidSucceed { get; }
    }
}
