/*
 * Immutable data carried by the DataStorage exchange events: the call's name, its stage and the
 * time elapsed.
 */
using System;

namespace Alnotor.Warehouse.Compact
{
    /// <summary>
    /// DataStorage raises Starting once, ProcessingInServer while waiting, then Finished, which
    /// also comes after a failed call.
    /// </summary>
    public enum ExchangeMessageState
    {
        Starting,
        ProcessingInServer,
        Finished
    }

    public class ExchangeEventArgs : EventArgs
    {
        public ExchangeEventArgs(string message, ExchangeMessageState messageState, long timeSpent)
        {
            Message = message;
            MessageState = messageState;
            TimeSpent = timeSpent;
        }

        /// <summary>The server call's name.</summary>
        public string Message { get; private set; }

        public ExchangeMessageState MessageState { get; private set; }

        /// <summary>Milliseconds since the call started.</summary>
        public long TimeSpent { get; private set; }
    }
}
