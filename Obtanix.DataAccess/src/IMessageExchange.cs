/*
 * Contract for one request and reply exchanged over DataStream objects, with a Finished event,
 * abort support and state flags.
 */
using System;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    public interface IMessageExchange
    {
        void ReadReplyFrom(DataStream inStream);

        void WriteRequestTo(DataStream outStream);

        event MessageExchangedFinishedDelegate Finished;

        Boolean Aborted { get; }

        void Abort();

        bool IsLarge { get; }

        bool IsFinished { get; }

        bool DidSucceed { get; }
    }
}
