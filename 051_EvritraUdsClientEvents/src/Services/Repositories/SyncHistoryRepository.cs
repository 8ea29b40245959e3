/*
 * Records the outcome of each sync run in sync_history and answers where the next sync should
 * resume. A run marked all-success, or failed but not to be retried, counts as final. The newest
 * final row supplies LastSyncedItem as the resume point. Writes and pruning share one static
 * semaphore. Pruning keeps the newest final row regardless of age, so the resume point survives
 * retention.
 */
using Evritra.Uds.ClientEvents.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;

namespace Evritra.Uds.ClientEvents.Services.Repositories
{

    public class SyncHistoryRepository
    {
        /// <summary>
        /// Static, so adds and prunes are serialized across all SyncHistoryRepository instances. It
        /// is separate from EventRepository's lock.
        /// </summary>
        private static readonly SemaphoreSlim _dbWriteLock = new SemaphoreSlim(1, 1);


        private readonly EventDatabase _eventDatabase;

        public SyncHistoryRepository(EventDatabase eventDatabase)
        {
            _eventDatabase = eventDatabase ?? throw new ArgumentNullException(nameof(eventDatabase));
        }

        /// <summary>
        /// A record may be all-success, retryable, or neither, but never both. That keeps the
        /// finality test used below unambiguous. Returns the new row id.
        /// </summary>
        public int AddRecord(SyncRecord eventHistory)
        {
            int rowId = -1;

            if (eventHistory == null)
            {
                throw new ArgumentNullException(nameof(eventHistory));
            }

            if (eventHistory.AllSuccess && eventHistory.ShouldRetry)
            {
                throw new System.ArgumentException("AllSuccess and ShouldRetry cannot be both true.");
            }

            _dbWriteLock.Wait();
            try
            {
                using (var connection = _eventDatabase.GetConnection())
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"
                            INSERT INTO sync_history (
                                occured_at, all_success, should_retry, last_synced_item, stats
                            ) VALUES (
                                @OccuredAt, @AllSuccess, @ShouldRetry, @LastSyncedItem, @Stats
                            );";

                        command.Parameters.AddWithValue("@OccuredAt", TimeTools.ToString(eventHistory.OccuredAt));
                        // Both branches produce 1 for true and 0 for false, which is what the
                        // readers below compare against.
                        command.Parameters.AddWithValue("@AllSuccess", eventHistory.AllSuccess ? 1 : Convert.ToInt32(eventHistory.AllSuccess));
                        command.Parameters.AddWithValue("@ShouldRetry", eventHistory.ShouldRetry ? 1 : Convert.ToInt32(eventHistory.ShouldRetry));
                        command.Parameters.AddWithValue("@LastSyncedItem", eventHistory.LastSyncedItem);
                        command.Parameters.AddWithValue("@Stats", JsonTools.TrySerialize(eventHistory.Stats));
                        command.ExecuteNonQuery();
                    }
                    rowId = (int)connection.LastInsertRowId;
                }
            }
            finally
            {
                _dbWriteLock.Release();
            }

            return rowId;
        }

        /// <summary>
        /// A row counts as a resume point when all_success is 1, or when both flags are 0. Flags
        /// (1,0) and (0,0) qualify, while a retryable failure (0,1) is skipped so its events are
        /// sent again. Returns null when no such row exists.
        /// </summary>
        public SyncRecord GetWhereToResumeFrom()
        {
            using (var connection = _eventDatabase.GetConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                    SELECT internal_id, occured_at, all_success, should_retry, last_synced_item, stats
                    FROM sync_history
                    WHERE (all_success IS true) OR (all_success IS false AND should_retry IS false) 
                    ORDER BY internal_id DESC
                    LIMIT 1;";

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new SyncRecord()
                        {
                            InternalId = reader.GetInt32(0),
                            OccuredAt = reader.SafeGetDateTime(1) ?? throw new System.InvalidOperationException("Failed to get date from record"),
                            AllSuccess = (reader.GetInt32(2) == 1),
                            ShouldRetry = (reader.GetInt32(3) == 1),
                            LastSyncedItem = reader.GetInt32(4),
                            Stats = JsonTools.TryDeserialize<SyncStats>(reader.SafeGetString(5))
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns at most the 100 newest rows of every kind, newest first.
        /// </summary>
        public IEnumerable<SyncRecord> GetSyncHistory()
        {
            var list = new List<SyncRecord>();
            using (var connection = _eventDatabase.GetConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                    SELECT internal_id, occured_at, all_success, should_retry, last_synced_item, stats
                    FROM sync_history
                    ORDER BY internal_id DESC
                    LIMIT 100;";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new SyncRecord()
                        {
                            InternalId = reader.GetInt32(0),
                            OccuredAt = reader.SafeGetDateTime(1) ?? throw new System.InvalidOperationException("Failed to get date from record"),
                            AllSuccess = (reader.GetInt32(2) == 1),
                            ShouldRetry = (reader.GetInt32(3) == 1),
                            LastSyncedItem = reader.GetInt32(4),
                            Stats = JsonTools.TryDeserialize<SyncStats>(reader.SafeGetString(5))
                        });
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Ids from AUTOINCREMENT start at 1, so zero or negative ids are rejected up front. A
        /// missing id returns null.
        /// </summary>
        public SyncRecord GetRecord(int rowId)
        {
            if (rowId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rowId), "Row ID must be greater than zero.");
            }

            using (var connection = _eventDatabase.GetConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                        SELECT internal_id, occured_at, all_success, should_retry, last_synced_item, stats
                        FROM sync_history
                        WHERE internal_id = @RowId
                        LIMIT 1;";

                command.Parameters.AddWithValue("@RowId", rowId);

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new SyncRecord()
                        {
                            InternalId = reader.GetInt32(0),
                            OccuredAt = reader.SafeGetDateTime(1) ?? throw new System.InvalidOperationException("Failed to get date from record"),
                            AllSuccess = (reader.GetInt32(2) == 1),
                            ShouldRetry = (reader.GetInt32(3) == 1),
                            LastSyncedItem = reader.GetInt32(4),
                            Stats = JsonTools.TryDeserialize<SyncStats>(reader.SafeGetString(5))
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes final rows older than the cutoff but never touches retryable failures. It always
        /// spares the newest final row, the one GetWhereToResumeFrom returns. Without that
        /// exclusion, a long gap between successful syncs could delete the resume point and restart
        /// syncing from the beginning. Returns the number of rows deleted.
        /// </summary>
        public int PruneSyncRecordsBefore(DateTime retentionCutoff)
        {
            _dbWriteLock.Wait();
            try
            {
                using (var connection = _eventDatabase.GetConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                        DELETE FROM sync_history
                        WHERE occured_at < @Time 
                            AND (all_success OR NOT should_retry)
                            AND internal_id NOT IN (
                                SELECT MAX(internal_id)
                                FROM sync_history
                                WHERE all_success OR NOT should_retry
                            );"; //must not try to delete the one record that says we successfully sent all events up until the LastSyncedItem
                    command.Parameters.AddWithValue("@Time", TimeTools.ToString(retentionCutoff));

                    return Convert.ToInt32(command.ExecuteNonQuery());
                }
            }
            finally
            {
                _dbWriteLock.Release();
            }
        }
    }
}
