/*
 * Exposes the message information table to callers through IMessageInformationAgent. The
 * constructor obtains the table from GetInstance and calls CreateTable before any other method can
 * run. The read methods catch, log and return an empty list on failure. Add and remove go directly
 * to the table, so their exceptions propagate and their bool is whatever the table returns.
 */
using GenericMessagingAddin.Services.Repositories.SQLite;
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    public class MessageInformationRepository : IMessageInformationAgent
    {
        private MessageInformationTable _messageInformationTable;

        public MessageInformationRepository()
        {
            Initialize();
        }

        public bool AddToInformation(MessageInformationItem item)
        {
            return _messageInformationTable.AddToInformation(item);
        }

        public IEnumerable<MessageInformationItem> GetAllMessageInformation()
        {
            // This empty list is returned only when the table call throws; on success the table's
            // own sequence is returned.
            List<MessageInformationItem> messageInformationList = new List<MessageInformationItem>();
            try
            {
                return _messageInformationTable.GetAllMessageInformation();
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error($"{nameof(MessageInformationRepository)}: GetAllMessageInformation exception: {exc}");
            }
            return messageInformationList;
        }

        /// <summary>
        /// Narrows the lookup by both message ID and association, whereas the overload below
        /// matches on message ID alone.
        /// </summary>
        public IEnumerable<MessageInformationItem> GetMessageInformation(Guid messageId, string association)
        {
            List<MessageInformationItem> messageInformationList = new List<MessageInformationItem>();
            try
            {
                return _messageInformationTable.GetMessageInformation(messageId, association);
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error($"{nameof(MessageInformationRepository)}: GetMessageInformation exception: {exc}");
            }
            return messageInformationList;
        }

        public IEnumerable<MessageInformationItem> GetMessageInformation(Guid messageId)
        {
            List<MessageInformationItem> messageInformationList = new List<MessageInformationItem>();
            try
            {
                return _messageInformationTable.GetMessageInformation(messageId);
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error($"{nameof(MessageInformationRepository)}: GetMessageInformation exception: {exc}");
            }
            return messageInformationList;
        }

        /// <summary>
        /// Takes the same message ID and association pair that the two-argument lookup uses.
        /// </summary>
        public bool RemoveInformation(Guid messageId, string association)
        {
            return _messageInformationTable.RemoveInformation(messageId, association);
        }

        private void Initialize()
        {
            _messageInformationTable = MessageInformationTable.GetInstance();
            _messageInformationTable.CreateTable();
            LogUtil.Logger.Info($"{nameof(MessageInformationRepository)} : Message information has successfully initialized.");
        }
    }

}
