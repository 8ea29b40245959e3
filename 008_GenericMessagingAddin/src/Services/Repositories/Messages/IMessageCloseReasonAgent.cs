/*
 * Records and looks up why a message closed, keyed by message Guid and MessageCloseReasonType.
 * Unknown is 0, followed by Click and Timeout. Recording also takes a free-form argument and
 * reports success as bool.
 */
using System;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    public enum MessageCloseReasonType : int
    {
        Unknown,
        Click,
        Timeout
    }

    public interface IMessageCloseReasonAgent
    {
        IEnumerable<CloseReasonItem> GetCloseReasons(Guid messageId, MessageCloseReasonType type);

        bool RecordCloseReason(Guid messageId, MessageCloseReasonType type, string argument);
    }
}
