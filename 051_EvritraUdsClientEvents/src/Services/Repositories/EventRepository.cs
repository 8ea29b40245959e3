/*
 * Stores and queries client events in the contextual_events table through connections from
 * EventDatabase. Writes go through a static semaphore shared by every instance of this class, so
 * inserts and deletes never overlap each other. Reads take no lock. Readers page forward by id for
 * syncing, or fetch the newest rows. Deletion needs both an id cutoff and a time cutoff, so events
 * newer than the last synced id stay.
 */
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;

namespace Evritra.Uds.ClientEvents.Services.Repositories
{
    public class EventRepository
    {
        /// <summary>
        /// Static, so the one-at-a-time rule spans all EventRepository instances. It does not
        /// coordinate with the other repositories' locks.
        /// </summary>
        private static readonly SemaphoreSlim _dbWriteLock = new SemaphoreSlim(1, 1);

        private readonly EventDatabase _eventDatabase;

        public EventRepository(EventDatabase eventDatabase)
        {
            _eventDatabase = eventDatabase ?? throw new ArgumentNullException(nameof(eventDatabase));
        }

        public void AddEvent(EventRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            _dbWriteLock.Wait();
            try
            {
                using (var connection = _eventDatabase.GetConnection())
                using (var command = connection.CreateCommand())
                {
                    // json() makes SQLite parse the serialized text, so text that is not
                    // well-formed JSON fails the insert instead of being stored as-is.
                    command.CommandText = @"
                        INSERT INTO contextual_events (
                            recorded_at, event, context
                        ) VALUES (
                            @RecordedAt, json(@Event), json(@Context)
                        );";
                    command.Parameters.AddWithValue("@RecordedAt", TimeTools.ToString(record.RecordedAt));
                    command.Parameters.AddWithValue("@Event", JsonTools.TrySerialize(record.Event));
                    command.Parameters.AddWithValue("@Context", JsonTools.TrySerialize(record.Context));
                    command.ExecuteNonQuery();
                }

            }
            finally
            {
                _dbWriteLock.Release();
            }
        }

        /// <summary>
        /// Either every record is inserted or none is: each insert runs inside one transaction, and
        /// any failure rolls it back. An empty sequence commits an empty transaction.
        /// </summary>
        public void AddEvents(IEnumerable<EventRecord> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _dbWriteLock.Wait();
            try
            {
                using (var connection = _eventDatabase.GetConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                        INSERT INTO contextual_events (
                            recorded_at, event, context
                        ) VALUES (
                            @RecordedAt, json(@Event), json(@Context)
                        );";

                    using (var transaction = connection.BeginTransaction())
                    {
                        // The command and its three parameters are created once and reused for
                        // each row; only their values change per iteration.
                        command.Parameters.Add(new SQLiteParameter("@RecordedAt"));
                        command.Parameters.Add(new SQLiteParameter("@Event"));
                        command.Parameters.Add(new SQLiteParameter("@Context"));


                        try
                        {
                            // Count() and ElementAt() walk the sequence again on each iteration.
                            // The caller must therefore pass a sequence that yields the same items
                            // every time, such as a list.
                            for (int i = 0; i < items.Count(); i++)
                            {
                                var record = items.ElementAt(i);

                                command.Parameters[0].Value = TimeTools.ToString(record.RecordedAt);
                                command.Parameters[1].Value = JsonTools.TrySerialize(record.Event);
                                command.Parameters[2].Value = JsonTools.TrySerialize(record.Context);

                                var affectedRows = command.ExecuteNonQuery();
                                // A single-row INSERT is expected to affect exactly one row;
                                // anything else is treated as a failure and rolls back the whole
                                // batch.
                                if (affectedRows != 1)
                                {
                                    throw new System.InvalidOperationException($"Error while inserting event {i} of {items.Count()}. Will need to roll back ");
                                }
                            }

                            //all is good.. finalize commit

                            transaction.Commit();
                        }
                        catch (Exception) //something bad, roll back
                        {
                            transaction.Rollback();
                            // Rethrows the original exception after rollback, so the caller sees
                            // the real cause and knows nothing was committed.
                            throw;
                        }
                    }
                }

            }
            finally
            {
                _dbWriteLock.Release();
            }
        }

        /// <summary>
        /// Pages forward from an id. For example, with id 100, max 500 and offset 0 it returns ids
        /// 101 upward, at most 500 rows, oldest first. A null id becomes 0, and since autoincrement
        /// ids start at 1 that reads from the beginning.
        /// </summary>
        public IEnumerable<EventRecord> GetEventsAfter(int? id, int max = 500, int offset = 0)
        {
            id = id ?? 0;

            using (var connection = _eventDatabase.GetConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                    SELECT 
                        internal_id, recorded_at, event, context
                    FROM contextual_events
                    WHERE internal_id > @Id
                    ORDER BY internal_id ASC
                    LIMIT @max
                    OFFSET @offset;";
                command.Parameters.AddWithValue("@Id", id);
                command.Parameters.AddWithValue("@max", max);
                command.Parameters.AddWithValue("@offset", offset);

                // Safe to return from inside the using block because the helper copies all rows
                // into a list before the connection is disposed.
                return ExecuteCommandForManyResults(command);
            }
        }


        /// <summary>
        /// Newest first, because rows are ordered by descending id.
        /// </summary>
        public IEnumerable<EventRecord> GetMostRecentEvents(int max = 10)
        {
            using (var connection = _eventDatabase.GetConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                    SELECT 
                        internal_id, recorded_at, event, context
                    FROM contextual_events
                    ORDER BY internal_id DESC
                    LIMIT @max";

                command.Parameters.AddWithValue("@max", max);

                return ExecuteCommandForManyResults(command);
            }
        }

        /// <summary>
        /// A row is deleted only when it is older on both counts. With cutoff id 200 and a cutoff
        /// time of one week ago, an event with id 150 recorded yesterday survives, as does one with
        /// id 250 recorded last month.
        /// </summary>
        public int DeleteEventsBefore(int retentionCutoffId, DateTime retentionCutoffTime)
        {
            _dbWriteLock.Wait();
            try
            {
                using (var connection = _eventDatabase.GetConnection())
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                        DELETE FROM contextual_events
                        WHERE internal_id < @Id
                        AND recorded_at < @Time"; // must do both to avoid deleting un-synced events

                    command.Parameters.AddWithValue("@Id", retentionCutoffId);
                    command.Parameters.AddWithValue("@Time", TimeTools.ToString(retentionCutoffTime));

                    return Convert.ToInt32(command.ExecuteNonQuery());
                }
            }
            finally
            {
                _dbWriteLock.Release();
            }
        }

        /// <summary>
        /// Reads every row into a list. A NULL recorded_at aborts the read with
        /// InvalidOperationException, while event and context are passed to TryDeserialize even
        /// when the column is NULL.
        /// </summary>
        private static IEnumerable<EventRecord> ExecuteCommandForManyResults(SQLiteCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var list = new List<EventRecord>();

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(new EventRecord()
                    {
                        InternalId = reader.GetInt32(0),
                        RecordedAt = reader.SafeGetDateTime(1) ?? throw new System.InvalidOperationException("Failed to Recorded At date from record"),
                        Event = JsonTools.TryDeserialize<ClientEvent>(reader.SafeGetString(2)),
                        Context = JsonTools.TryDeserialize<Context>(reader.SafeGetString(3))
                    });
                }
            }

            return list;
        }
    }
}
