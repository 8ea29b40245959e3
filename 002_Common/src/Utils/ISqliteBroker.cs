using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;
using Common.Model;
using Common.Model.Sql;
using System;

namespace Common.Utils
{
    /// <summary>
    /// An interface of sqlite DB broker
    /// </summary>
    public interface ISqliteDbBroker
    {
        /// <summary>
        /// Get table broker
        /// </summary>
        ISqliteTableBroker GetTableBroker(TableType tableType);

        /// <summary>
        /// Clean DB data by time span
        /// </summary>
        void CleanData(long remainTimeSpan);

        /// <summary>
        /// Stop this broker
        /// </summary>
        void TryQuit();

        /// <summary>
        /// Get size of DB
        /// </summary>
        long GetDbSize();

        /// <summary>
        /// Get a SQLite connection instance with read-write capability
        /// </summary>
        SQLiteConnection GetReadWriteConnection();

        /// <summary>
        /// Get statics report
        /// </summary>
        /// <returns>DBStaticsReport, can't be null</returns>
        DBStaticsReport GetTableReport();

        /// <summary>
        /// Call vacuum on SQLite DB file
        /// </summary>
        bool Vacuum();

        /// <summary>
        /// Clean all outdated data which exceeds threshold
        /// </summary>
        void CleanOutdatedData();
    }

    /// <summary>
    /// Table type of SQLite table
    /// </summary>
    public enum TableType
    {
        /// <summary>
        /// Telemetry table
        /// </summary>
        NormalEventTable = 0,

        /// <summary>
        /// Enforced table, which will override user setting
        /// </summary>
        EnforcedEventTable = 1,
        /// <summary>
        /// Enforced table, which need to send groups
        /// </summary>
        EnforcedFullPackageEventTable = 2
    }

    /// <summary>
    /// An interface of sqlite table broker
    /// </summary>
    public interface ISqliteTableBroker
    {
        /// <summary>
        /// Table name
        /// </summary>
        string TableName { get; }

        /// <summary>
        /// Whether this table can be enforced
        /// </summary>
        bool Enforced { get; }

        /// <summary>
        /// Whether this table needs to be packaged
        /// </summary>
        bool FullPackaged { get; }
        
        /// <summary>
        /// Init table
        /// </summary>
        bool Init();

        /// <summary>
        /// Add a metric item
        /// </summary>
        /// <returns>(True,EventObject) if add item into queue successfully; Or (false, null) if queue is full</returns>
        Tuple<bool, ManualResetEvent> AddEventToQueue(LogEventRequestEx metricItem);

        /// <summary>
        /// Add a list of metric items
        /// </summary>
        /// <returns>(True,EventObject) if add item into queue successfully; Or (false, null) if queue is full</returns>
        Tuple<bool, ManualResetEvent> AddEventToQueue(List<LogEventRequestEx> metricItemList);

        /// <summary>
        /// Mark list of events as failure
        /// </summary>
        void MarkAsFail(List<MetricDataRecord> metricItemList);

        /// <summary>
        /// Remove a list of metric items
        /// </summary>
        void MarkAsDeleted(IEnumerable<long> idArray);

        /// <summary>
        /// Require a list of metric items
        /// </summary>
        List<MetricDataRecord> GetEvents(string systemUser, string currentUser, int size = 100);

        /// <summary>
        /// Clean data periodically
        /// </summary>
        void CleanData(long remainTimeSpan);

        /// <summary>
        /// Stop this broker
        /// </summary>
        void TryQuit();

        /// <summary>
        /// Get table reports
        /// </summary>
        /// <returns>TableStaticsReport, can't be null</returns>
        TableStaticsReport GetStaticsReport();

        /// <summary>
        /// Clean all outdated rows which exceeds configured threshold
        /// </summary>
        void CleanOutdatedRows();

        /// <summary>
        /// Persist events to DB immediately
        /// </summary>
        void PersistToDbImmediately(List<LogEventRequestEx> events);
    }
}
