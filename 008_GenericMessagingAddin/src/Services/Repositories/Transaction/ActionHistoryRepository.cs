/*
 * Gives callers message transaction history while shielding them from errors, on top of the shared
 * MessageTransactionTable. The constructor gets the table instance and calls CreateTable on it, so
 * the table exists before any query. The read methods return an empty list when the message id or
 * category is empty, and also after logging any exception. GetLatestDisplayedTime returns
 * DateTime.MinValue when there is no history or the lookup fails. RecordTransaction writes
 * straight through, and after a successful Displayed record it asks OOBEQuietPeriodAgent to
 * recalculate. TransactionItem is an immutable value for one history entry.
 */
using GenericMessagingAddin.Services.Repositories.SQLite;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Globalization;
using GenericMessagingAddin.Services.Evaluation;

namespace GenericMessagingAddin.Services.Repositories.Transaction
{
    public class ActionHistoryRepository : IMessageTransactionAgent
    {
        /// <summary>
        /// Set in Initialize from the constructor. Every repository instance shares the same table
        /// singleton.
        /// </summary>
        private MessageTransactionTable _transactionTable;

        public ActionHistoryRepository()
        {
            Initialize();
        }

        public IEnumerable<TransactionItem> GetHistoryForCategory(string categoryId, TransactionType type, TimeSpan timespan)
        {
            // This default empty list is what comes back when categoryId is empty or the query
            // throws.
            IEnumerable<TransactionItem> messageHistory = new List<TransactionItem>();
            try
            {
                if (!string.IsNullOrEmpty(categoryId))
                {
                    // The window runs from timespan before now up to now, so a 7-day TimeSpan
                    // covers the last seven days. A negative timespan puts the start after the
                    // end.
                    DateTime startTime = DateTime.Now - timespan;
                    DateTime endTime = DateTime.Now;
                    
                    // Both bounds are sent down as local-time strings in invariant culture, using
                    // the yyyy-MM-ddTHH:mm:ss pattern.
                    var startDateTime =startTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    var endDateTime =endTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    messageHistory = _transactionTable.GetHistoryForCategory(categoryId, type, startDateTime, endDateTime);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ActionHistoryRepository : History not retrived by GetHistory. ErrMsg:" + ex.Message);
            }

            return messageHistory;
        }

        public DateTime GetLatestDisplayedTime()
        {
            try
            {
                var transactionItems = _transactionTable.GetLatestDisplayedFromHistory();
                // ElementAt(0) on an empty sequence throws ArgumentOutOfRangeException. It is
                // caught below, so having no displayed history gives DateTime.MinValue.
                var transactionItem = System.Linq.Enumerable.ElementAt(transactionItems, 0);
                return transactionItem.Occurance;
            }
            catch (Exception ex)
            {
                Logger.Error("ActionHistoryRepository : History not retrived by GetLatestDisplayedTime. error: " + ex.Message);
            }
            // DateTime.MinValue marks both "never displayed" and a failed lookup.
            return DateTime.MinValue;
        }


        public IEnumerable<TransactionItem> GetHistory(Guid messageId, TransactionType action)
        {
            IEnumerable<TransactionItem> messageHistory = new List<TransactionItem>();
            try
            {
                if (messageId != Guid.Empty)
                {
                    messageHistory = _transactionTable.GetHistory(messageId, action);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ActionHistoryRepository : History not retrived by GetHistory. ErrMsg:" + ex.Message);
            }
            return messageHistory;
        }

        /// <summary>
        /// sessionId is passed through unchecked, and only the message id is guarded.
        /// </summary>
        public IEnumerable<TransactionItem> GetHistory(Guid messageId, TransactionType action, string sessionId)
        {
            IEnumerable<TransactionItem> messageHistory = new List<TransactionItem>();
            try
            {
                if (messageId != Guid.Empty)
                {
                    messageHistory = _transactionTable.GetHistory(messageId, action, sessionId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ActionHistoryRepository : History not retrived by GetHistory. ErrMsg:" + ex.Message);
            }
            return messageHistory;
        }

        public IEnumerable<TransactionItem> GetAllHistory()
        {
            IEnumerable<TransactionItem> messageHistory = new List<TransactionItem>();
            try
            {
                // There is no guard here. Any exception leaves the empty default list in place.
                messageHistory = _transactionTable.GetAllHistory();
            }
            catch (Exception ex)
            {
                Logger.Error("ActionHistoryRepository : History not retrived by GetAllHistory. ErrMsg:" + ex.Message);
            }
            return messageHistory;
        }

        public IEnumerable<TransactionItem> GetHistory(Guid messageId)
        {
            IEnumerable<TransactionItem> messageHistory = new List<TransactionItem>();
            try
            {
                if (messageId != Guid.Empty)
                {
                    messageHistory = _transactionTable.GetHistory(messageId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ActionHistoryRepository : History not retrived by GetHistory. ErrMsg:" + ex.Message);
            }
            return messageHistory;
        }

        public bool RecordTransaction(Guid messageId, TransactionType type, string sessionId)
        {
            // There is no try/catch, so, unlike the read methods, exceptions from the table or the
            // quiet-period agent reach the caller.
            var recordTransaction = _transactionTable.RecordTransaction(messageId, type, sessionId);
            // The recalculation runs only for Displayed transactions that were actually recorded.
            if (type == TransactionType.Displayed && recordTransaction)
            {
                OOBEQuietPeriodAgent.GetInstance().CalculateAndUpdateAllFullBookedFlag();
            }
            return recordTransaction;
        }



        /// <summary>
        /// Called only from the constructor. CreateTable's result is ignored, and every new
        /// repository calls it again on the shared table.
        /// </summary>
        private void Initialize()
        {
            _transactionTable = MessageTransactionTable.GetInstance();
            _transactionTable.CreateTable();

            Logger.Info("ActionHistoryRepository : Action history has sucessfully initialized.");
        }
    }
    /// <summary>
    /// A default(TransactionItem) has a null SessionId, while the constructor defaults SessionId to
    /// "".
    /// </summary>
    public struct TransactionItem
    {
        public TransactionItem(TransactionType action, Guid messageId, DateTime occurance, string sessionId = "")
        {
            this.Type = action;
            this.MessageId = messageId;
            this.Occurance = occurance;
            this.SessionId = sessionId;
        }

        public TransactionType Type { get; }

        public Guid MessageId { get; }

        /// <summary>
        /// Spelled Occurance. GetLatestDisplayedTime reads this property.
        /// </summary>
        public DateTime Occurance { get; }

        public string SessionId { get; }
    }
}
