/*
 * Buffers telemetry requests in memory, stores them in one SQLite table, serves stored rows back
 * and tracks their sending state. AddEventToQueue wakes a background thread started by Init; that
 * thread swaps out the queue, inserts the batch in one transaction, then sets the ManualResetEvent
 * handed to those callers so they can wait for storage. Readers take unsent rows with GetEvents
 * and then call MarkAsDeleted, which only stamps sent_time, or MarkAsFail; CleanData and
 * CleanOutdatedRows later delete rows by age. Every database step holds the static
 * DbOperationLock.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Common.Model;
using Common.Model.Sql;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;

// ReSharper disable InconsistentlySynchronizedField

namespace Common.Utils
{
    public class SqliteTableBroker : ISqliteTableBroker
    {
        /// <summary>
        /// Static, so it is one lock for every broker instance: operations on different tables are
        /// serialized against each other too, not just within one table.
        /// </summary>
        public static readonly object DbOperationLock = new object();
        private readonly object _requestQueueLock = new object();
        /// <summary>
        /// Each Set wakes the persistent thread once, and several Sets before it waits collapse
        /// into one wake-up, which works because the thread takes the whole queue on each wake.
        /// </summary>
        private readonly AutoResetEvent _metricComeSignal = new AutoResetEvent(false);
        /// <summary>
        /// Not readonly: SwapRequestQueue replaces it with a fresh event each time it takes a
        /// batch, so the event a caller received is set only when the batch holding that caller's
        /// request has been handled.
        /// </summary>
        private ManualResetEvent _storageDoneSignal = new ManualResetEvent(false);
        /// <summary>
        /// Swapped rather than cleared by SwapRequestQueue, so the thread can insert the taken list
        /// outside _requestQueueLock while new requests go into the new list.
        /// </summary>
        private List<LogEventRequestEx> _requestQueue = new List<LogEventRequestEx>();
        private readonly TableType _tableType;
        private readonly ISqliteDbBroker _iDbHost;
        /// <summary>
        /// Set by TryQuit and read by the persistent thread only after each batch.
        /// </summary>
        private bool _exit;
        private bool _isInit;
        private readonly String _sqlCreateEventTable;

        /// <summary>
        /// Only builds state; no database work happens until Init runs SetupTable.
        /// </summary>
        public SqliteTableBroker(ISqliteDbBroker dbHost, TableType tableType)
        {
            _tableType = tableType;
            _iDbHost = dbHost;
            TableName = GetTableName(tableType);

            // IF NOT EXISTS leaves an existing table and its rows as they are, so this can run on
            // each start. create_time defaults to the insert time, and sent_time stays NULL until
            // a row is marked as sent.
            _sqlCreateEventTable = "CREATE TABLE IF NOT EXISTS `" + TableName + "` " +
                                   "(`id` INTEGER PRIMARY KEY AUTOINCREMENT," +
                                   "`user_id`	TEXT NOT NULL," +
                                   "`user_lid`	TEXT DEFAULT NULL," +
                                   "`app_key`	TEXT NOT NULL," +
                                   "`app_name`	TEXT NOT NULL," +
                                   "`app_version`	TEXT NOT NULL," +
                                   "`event_name`	TEXT NOT NULL," +
                                   "`event_date`	TEXT NOT NULL,"+
                                   "`event_data`	TEXT NOT NULL," +
                                   "`fail_count`	INTEGER NOT NULL," +
                                   "`create_time`	TEXT DEFAULT (datetime('now'))," +
                                   "`sent_time`	TEXT," +
                                   "`extension`	TEXT DEFAULT NULL) ";
        }

        public string TableName { get; }

        /// <summary>
        /// True for both enforced table types; FullPackaged is true only for the full-package one,
        /// so a full-package table is also Enforced.
        /// </summary>
        public bool Enforced => _tableType == TableType.EnforcedEventTable || _tableType == TableType.EnforcedFullPackageEventTable;

        public bool FullPackaged => _tableType == TableType.EnforcedFullPackageEventTable;

        /// <summary>
        /// Adds one request under the queue lock and wakes the thread. The check is Count &gt;
        /// 1000, so a queue holding 1000 still accepts one more and refusal starts at 1001. On
        /// refusal it still signals so the thread drains the backlog, and returns false with the
        /// current done signal.
        /// </summary>
        public Tuple<bool, ManualResetEvent> AddEventToQueue(LogEventRequestEx metricRequest)
        {
            lock (_requestQueueLock)
            {
                if (_requestQueue.Count > 1000)
                {
                    _metricComeSignal.Set();
                    Logger.Error("metric event queue overflow");
                    return new Tuple<bool, ManualResetEvent>(false, _storageDoneSignal);
                }

                _requestQueue.Add(metricRequest);

                _metricComeSignal.Set();

                return new Tuple<bool, ManualResetEvent>(true, _storageDoneSignal);
            }
        }

        /// <summary>
        /// Like the single form, but the size check looks only at the current count and the list is
        /// then added whole, whatever its own length; on refusal the returned signal is null.
        /// </summary>
        public Tuple<bool, ManualResetEvent> AddEventToQueue(List<LogEventRequestEx> metricItemList)
        {
            lock (_requestQueueLock)
            {
                if (_requestQueue.Count > 1000)
                {
                    _metricComeSignal.Set();
                    Logger.Error("metric event queue overflow");
                    return new Tuple<bool, ManualResetEvent>(false, null);
                }
                _requestQueue.AddRange(metricItemList);
                _metricComeSignal.Set();

                return new Tuple<bool, ManualResetEvent>(true, _storageDoneSignal);
            }
        }

        /// <summary>
        /// Returns up to size rows still unsent (sent_time NULL) that belong to either user, lowest
        /// id first; an empty list when none match, and null when there is no connection or the
        /// query throws.
        /// </summary>
        public List<MetricDataRecord> GetEvents(string systemUser, string logonUser, int size = 100)
        {
            var dbConnection = _iDbHost.GetReadWriteConnection();

            if (dbConnection == null)
            {
                Logger.Warn("(Fail to open connection when fetching metric data");
                return null;
            }

            lock (DbOperationLock)
            {
                using (var command = new SQLiteCommand(
                    "select * from " + TableName + " where (user_id = @system_user or user_id = @current_user) " +
                    " and sent_time is null order by id asc LIMIT " + size, dbConnection))
                {
                    var metricItemList = new List<MetricDataRecord>();
                    command.Parameters.AddWithValue("@system_user", systemUser);
                    command.Parameters.AddWithValue("@current_user", logonUser);
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // TryParse leaves 0 when the stored value cannot be parsed.
                                long.TryParse(reader["id"].ToString(), out var id);
                                int.TryParse(reader["fail_count"].ToString(), out var failCount);
                                var item = new MetricDataRecord
                                {
                                    Id = id,
                                    FailCount = failCount,
                                    EventDate = reader["event_date"] as string,
                                    CreateTime = reader["create_time"] as string,
                                    UserId = reader["user_id"] as string,
                                    UserLId = reader["user_lid"] as string,
                                    AppKey = reader["app_key"] as string,
                                    AppName = reader["app_name"] as string,
                                    AppVersion = reader["app_version"] as string,
                                    EventName = reader["event_name"] as string,
                                    EventData = reader["event_data"] as string,
                                    Extension = reader["extension"] as string
                                };

                                metricItemList.Add(item);
                            }
                        }

                        return metricItemList;
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Load telemetry from db failed: " + e.Message);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes each record's fail_count as the count it was read with plus one, all in one
        /// transaction; a record read with FailCount 2 is stored as 3. The new value comes from the
        /// in-memory record, not from the current row.
        /// </summary>
        public void MarkAsFail(List<MetricDataRecord> metricItemList)
        {
            var dbConnection = _iDbHost.GetReadWriteConnection();

            if (dbConnection == null)
            {
                Logger.Warn("Fail to open connection when changing metric status");
                return;
            }

            lock (DbOperationLock)
            {
                using (var transaction = dbConnection.BeginTransaction())
                {
                    foreach (var metricDataRecord in metricItemList)
                    {
                        using (var command =
                            new SQLiteCommand("update " + TableName + " set fail_count = @fail_count where id = @id",
                                dbConnection))
                        {
                            command.Parameters.AddWithValue("@id", metricDataRecord.Id);
                            command.Parameters.AddWithValue("@fail_count", metricDataRecord.FailCount + 1);

                            var affect = command.ExecuteNonQuery();
                            Logger.Warn($"Marking transmission failure for items: {affect}");
                        }
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Marks rows as sent by stamping sent_time with the current time; GetEvents stops
        /// returning them, but they stay in the table until CleanData removes them.
        /// </summary>
        public void MarkAsDeleted(IEnumerable<long> idArray)
        {
            var dbConnection = _iDbHost.GetReadWriteConnection();

            if (dbConnection == null)
            {
                Logger.Warn("Fail to open connection when changing metric status");
                return;
            }

            lock (DbOperationLock)
            {
                // Builds a quoted list for the IN clause: ids 5 and 7 give ('5','7').
                var idArrayStr = "('" + string.Join("','", idArray.ToArray()) + "')";
                using (var command = new SQLiteCommand(
                    "update " + TableName + " set sent_time = datetime('now') where id in " + idArrayStr, dbConnection))
                {
                    try
                    {
                        var affect = command.ExecuteNonQuery();
                        Logger.Info($"mark item to be deleted: count = {affect}");
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Failed to mark item to be deleted " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes rows sent more than remainSeconds ago. Unsent rows have NULL sent_time, so the
        /// difference is NULL, the comparison is not true and they are kept. With remainSeconds
        /// 86400, a row sent two days ago is 172800 seconds old and is deleted.
        /// </summary>
        public void CleanData(long remainSeconds)
        {
            Logger.Info("start to clean expired data");
            var dbConnection = _iDbHost.GetReadWriteConnection();

            if (dbConnection == null)
            {
                Logger.Warn("Fail to open connection when changing metric status");
                return;
            }

            lock (DbOperationLock)
            {
                using (var command = new SQLiteCommand(
                    $"delete from {TableName} where strftime('%s','now') - strftime('%s', sent_time) > {remainSeconds}",
                    dbConnection))
                {
                    try
                    {
                        var affect = command.ExecuteNonQuery();
                        Logger.Info($"cleaning expired item count: {affect}");
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Failed to delete metrics " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers three counts, each query taking DbOperationLock on its own, so they are not one
        /// snapshot; a count that failed is reported as -1, and a null from GetDataRows becomes -1
        /// for both row counts.
        /// </summary>
        public TableStaticsReport GetStaticsReport()
        {
            var dbConnection = _iDbHost.GetReadWriteConnection();

            if (dbConnection == null)
            {
                Logger.Warn("(Fail to open connection when GetStaticsReport");
                return null;
            }

            var count = GetDataRows(dbConnection);
            var errors = GetErrorRows(dbConnection);
            var outdated = GetOutdatedRows(dbConnection);

            return new TableStaticsReport
            {
                SentRows = count?.SentRows ?? -1,
                UnSentRows = count?.UnSentRows ?? -1,
                ErrorRows = errors,
                OutdatedRows = outdated
            };
        }

        /// <summary>
        /// Deletes rows created more than 604800 seconds (seven days) ago, whether or not they were
        /// sent; age here is measured from create_time, not sent_time.
        /// </summary>
        public void CleanOutdatedRows()
        {
            Logger.Trace("CleanOutdatedRows for " + TableName + " start");
            var dbConnection = _iDbHost.GetReadWriteConnection();

            if (dbConnection == null)
            {
                Logger.Warn("Fail to open connection when CleanOutdatedRows");
                return;
            }

            lock (DbOperationLock)
            {
                var sql = "delete from " + TableName +
                    " where strftime('%s','now') - strftime('%s', create_time) > " + 604800;

                try
                {
                    var affected = ExecuteSql(sql, dbConnection);
                    Logger.Trace($"CleanOutdatedRows for {TableName} end: affect: {affected}");
                }
                catch (Exception exception)
                {
                    Logger.Warn("failed to clean outdated rows: " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Wakes the thread so it does not stay blocked on WaitOne; the loop stores whatever is
        /// still queued, then sees the flag and ends.
        /// </summary>
        public void TryQuit()
        {
            _exit = true;
            _metricComeSignal.Set();
        }

        /// <summary>
        /// Locks on the instance so concurrent calls do not create the table or start the thread
        /// twice. If SetupTable fails, _isInit stays false and a later call tries again; the thread
        /// starts only once the table exists.
        /// </summary>
        public bool Init()
        {
            lock (this)
            {
                if (!_isInit && SetupTable())
                {
                    CreatePersistentThread();
                    _isInit = true;
                }

                return _isInit;
            }
        }

        /// <summary>
        /// Inserts every request in one transaction under DbOperationLock. InsertEvent catches its
        /// own errors and returns false, so a failing row is logged and skipped while the rest
        /// still commit; errors from opening or committing the transaction are caught below and the
        /// batch is logged as not stored.
        /// </summary>
        public void PersistToDbImmediately(List<LogEventRequestEx> events)
        {
            var dbConnection = _iDbHost.GetReadWriteConnection();

            if (dbConnection == null)
            {
                Logger.Error($"drop metrics since invalid connection, rows: {events.Count}");
                return;
            }

            Logger.Info("Get database Connection");

            try
            {
                lock (DbOperationLock)
                {
                    Logger.Info("Start to insert metrics to database");
                    using (var transaction = dbConnection.BeginTransaction())
                    {
                        foreach (var e in events)
                        {
                            InsertEvent(e, dbConnection);
                        }

                        transaction.Commit();
                        Logger.Info($"Stored metrics into database, rows: {events.Count}");
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error($"failed to store metrics into database, rows: {events.Count},\n Error:\n {exception.Message}");
            }
        }

        private static int ExecuteSql(string sql, SQLiteConnection dbConnection)
        {
            using (var command = new SQLiteCommand(sql, dbConnection))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns false when getting the connection or running the create statement throws, which
        /// keeps Init from starting the thread.
        /// </summary>
        private bool SetupTable()
        {
            try
            {
                Logger.Info("start to setup table: " + TableName);
                var dbConnection = _iDbHost.GetReadWriteConnection();

                lock (DbOperationLock) //Changes to table structure is a writing operation.
                {
                    var result = ExecuteSql(_sqlCreateEventTable, dbConnection);
                    Logger.Info($"Created table result - {TableName}: {result}");
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("failed to create data table-" + TableName + ": " + e.Message);
            }

            return false;
        }

        private void CreatePersistentThread()
        {
            // Each wake-up takes the whole queue; a Set that arrived after a swap can wake it to
            // an empty queue, and then events is null and nothing is stored. The exit flag is read
            // only after the batch, so the wake from TryQuit still drains what is queued.
            var threadProducer = new Thread(() =>
            {
                do
                {
                    _metricComeSignal.WaitOne();
                    Logger.Info("Receive metrics storing signal");
                    var (doneSignal, events) = SwapRequestQueue();
                    if (events != null)
                    {
                        Logger.Info($"Get Metrics, Rows: {events.Count}");
                        PersistToDbImmediately(events);
                        // Set once PersistToDbImmediately returns, so waiters learn the batch was
                        // handled, not that it was stored; that method returns without storing
                        // when there is no connection.
                        doneSignal.Set();
                    }
                } while (!_exit);
                return;
            })
            { Name = "metrics_persistent_thread-" + TableName };

            try
            {
                threadProducer.Start();
            }
            catch (Exception e)
            {
                Logger.Warn("start persistent thread " + e.Message);
            }
        }

        /// <summary>
        /// Under the queue lock, hands back the current list and its done signal and installs fresh
        /// ones, so requests added afterwards get the new signal. Both are returned as null when
        /// the queue is empty.
        /// </summary>
        private Tuple<ManualResetEvent, List<LogEventRequestEx>> SwapRequestQueue()
        {
            ManualResetEvent doneSignal = null;
            List<LogEventRequestEx> events = null;

            lock (_requestQueueLock)
            {
                if (_requestQueue.Count > 0)
                {
                    doneSignal = _storageDoneSignal;
                    events = _requestQueue;
                    _storageDoneSignal = new ManualResetEvent(false);
                    _requestQueue = new List<LogEventRequestEx>();
                }
            }

            return new Tuple<ManualResetEvent, List<LogEventRequestEx>>(doneSignal, events);
        }

        /// <summary>
        /// Sets a row's initial state from the prepost flags: without PrePost, fail_count 0 and
        /// NULL sent_time, waiting to be sent; PrePost with success stamps sent_time now, so
        /// GetEvents skips it; PrePost without success gives fail_count 1 and NULL sent_time, so it
        /// is fetched again.
        /// </summary>
        private bool InsertEvent(LogEventRequestEx eventRequest, SQLiteConnection dbConnection)
        {
            var er = eventRequest;
            try
            {
                var failCount = 0;
                // Spliced into the SQL text rather than bound, because it must be the NULL keyword
                // or a datetime('now') call that SQLite evaluates; a bound parameter would store
                // that text as a plain string.
                var timeStr = "NULL";

                if (eventRequest.PrePost)
                {
                    if (eventRequest.PrePostSuccess)
                        timeStr = "datetime('now')";
                    else
                        failCount = 1;
                }

                using (var command =
                    new SQLiteCommand(
                        "insert into " + TableName +
                        " (user_id, user_lid, app_key, app_name, app_version, event_name, event_date ,event_data, fail_count, sent_time, extension)" +
                        " values (@user_id, @user_lid, @app_key, @app_name, @app_version, @event_name,  @event_date, @event_data, @fail_count, " +
                        timeStr + ", @extension);",
                        dbConnection))
                {
                    command.Parameters.AddWithValue("@user_id", er.SID);
                    command.Parameters.AddWithValue("@user_lid", er.UserLid);
                    command.Parameters.AddWithValue("@app_key", er.AppKey);
                    command.Parameters.AddWithValue("@app_name", er.AppName);
                    command.Parameters.AddWithValue("@app_version", er.AppVersion);
                    command.Parameters.AddWithValue("@event_name", er.EventName);
                    command.Parameters.AddWithValue("@event_date", er.EventDate);
                    command.Parameters.AddWithValue("@event_data", er.EData);
                    command.Parameters.AddWithValue("@fail_count", failCount);
                    command.Parameters.AddWithValue("@extension", Helper.PickExtension(eventRequest));

                    // Any result other than exactly one inserted row counts as a failure.
                    if (command.ExecuteNonQuery() != 1)
                    {
                        Logger.Warn("(AddEvent)failed to save the record");
                        return false;
                    }

                    return true;

                }
            }
            catch (Exception exception)
            {
                Logger.Warn("error when inserting metric event " + er.ToIntentedJson() + ", message: " + exception.Message);
            }

            return false;
        }

        /// <summary>
        /// Groups by whether sent_time is set, giving at most two rows: is_sent 1 with the sent
        /// count and 0 with the unsent count. Both counts start at 0, so a missing group reads as
        /// 0; 3 sent and 5 unsent rows give SentRows 3 and UnSentRows 5. Returns null when the
        /// query throws.
        /// </summary>
        private TableDataRowsReport GetDataRows(SQLiteConnection dbConnection)
        {
            lock (DbOperationLock)
            {
                using (var command =
                    new SQLiteCommand("SELECT (sent_time is NOT NULL) as is_sent, count(*) " +
                                      "from " + TableName + " GROUP by (sent_time is NOT NULL)", dbConnection))
                {
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            var report = new TableDataRowsReport{SentRows = 0,UnSentRows =  0};
                            while (reader.Read())
                            {
                                var rows = int.Parse(reader["count(*)"].ToString());
                                var isSent = reader["is_sent"].ToString();
                                if (isSent == "1")
                                {
                                    report.SentRows = rows;
                                }
                                else
                                {
                                    report.UnSentRows = rows;
                                }
                            }

                            return report;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn("Failed to get data rows: " + TableName + " - " + exception.Message);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts rows whose user_id or app_key is NULL or empty; count(*) yields one row, so the
        /// first read returns the result, and -1 means the query failed.
        /// </summary>
        private int GetErrorRows(SQLiteConnection dbConnection)
        {
            lock (DbOperationLock)
            {
                using (var command = new SQLiteCommand("select count(*) from " + TableName +
                                                       " where user_id is null or user_id = ''" +
                                                       " or app_key is null or app_key = ''", dbConnection))
                {
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                {
                                    return int.Parse(reader["count(*)"].ToString());
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn("Failed to get error rows: " + TableName + " - " + exception.Message);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Counts rows sent more than 604800 seconds ago; unsent rows have NULL sent_time and are
        /// not counted. This uses sent_time, while CleanOutdatedRows deletes by create_time.
        /// </summary>
        private int GetOutdatedRows(SQLiteConnection dbConnection)
        {
            lock (DbOperationLock)
            {
                using (var command = new SQLiteCommand(
                    $"select count(*) from {TableName} where strftime('%s','now') - strftime('%s', sent_time) > {604800}",
                    dbConnection))
                {
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                return int.Parse(reader["count(*)"].ToString());
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn("Failed to get outdated rows: " + TableName + " - " + exception.Message);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The two enforced types each map to their own table; every other value falls through to
        /// the normal table.
        /// </summary>
        private string GetTableName(TableType tableType)
        {
            switch (tableType)
            {
                case TableType.EnforcedEventTable:
                    return "tb_telemetry_enforced_event";
                case TableType.EnforcedFullPackageEventTable:
                    return "tb_telemetry_full_package_event";
                default:
                    return "tb_telemetry_normal_event";
            }
        }
    }
}
