/*
 * Transaction history per message. TransactionType names lifecycle steps from Installed to Closed,
 * plus Error. History can be read by message, type and session, or by category within a TimeSpan.
 * The agent also records a transaction and returns the latest displayed time.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace GenericMessagingAddin.Services.Repositories.Transaction
{
    public enum TransactionType
    {
        /// <summary>
        /// None is fixed at 0, so the members after it count up from 1 (Installed = 1 through Error
        /// = 8).
        /// </summary>
        None = 0,

        Installed,

        Requested,

        Scheduled,

        Queued,

        Displayed,

        Clicked,

        Closed,

        Error
    }
    public interface IMessageTransactionAgent
    {
        IEnumerable<TransactionItem> GetHistory(Guid messageId);

        IEnumerable<TransactionItem> GetHistory(Guid messageId, TransactionType type);

        IEnumerable<TransactionItem> GetHistory(Guid messageId, TransactionType type, string sessionId);

        IEnumerable<TransactionItem> GetAllHistory();

        bool RecordTransaction(Guid messageId, TransactionType type, string sessionId);

        IEnumerable<TransactionItem> GetHistoryForCategory(string categoryId, TransactionType type, TimeSpan timespan);

        DateTime GetLatestDisplayedTime();
    }
}
