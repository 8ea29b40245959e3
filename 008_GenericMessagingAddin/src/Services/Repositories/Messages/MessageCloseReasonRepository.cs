/*
 * Wraps the close-reason table so callers can record and look up why messages were closed.
 * Construction obtains the table through GetInstance and calls CreateTable, so every new
 * repository runs that step before any use. Lookups catch failures and return an empty list, while
 * recording passes straight through and lets exceptions reach the caller.
 */
using GenericMessagingAddin.Services.Repositories.SQLite;
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    public class MessageCloseReasonRepository : IMessageCloseReasonAgent
    {
        private MessageCloseReasonTable _messageCloseReasonTable;

        public MessageCloseReasonRepository()
        {
            Initialize();
        }

        public IEnumerable<CloseReasonItem> GetCloseReasons(Guid messageId, MessageCloseReasonType type)
        {
            IEnumerable<CloseReasonItem> reasonList = new List<CloseReasonItem>();

            try
            {
                // Guid.Empty returns the empty list at once, without touching the table.
                if (messageId != Guid.Empty)
                {
                    reasonList = _messageCloseReasonTable.GetCloseReasons(messageId, type);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(MessageCloseReasonRepository)} : GetCloseReason. ErrMsg:{ex.Message}");
            }

            return reasonList;
        }

        public bool RecordCloseReason(Guid messageId, MessageCloseReasonType type, string argument)
        {
            return _messageCloseReasonTable.RecordCloseReason(messageId, type, argument);
        }

        private void Initialize()
        {
            _messageCloseReasonTable = MessageCloseReasonTable.GetInstance();
            _messageCloseReasonTable.CreateTable();
            LogUtil.Logger.Info($"{nameof(MessageCloseReasonRepository)} : Message close reason table has successfully initialized.");
        }
    }
}
