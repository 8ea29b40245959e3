/*
 * Caches policy JWTs with their ETag and cache time in the policy_history table, and reads back
 * the newest entry or recent history. Inserts return the new row id read on the same connection.
 * Unlike the event and sync repositories, this class takes no write lock.
 */
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace Evritra.Uds.ClientEvents.Services.Repositories
{
    public class PolicyRepository
    {
        private readonly EventDatabase _eventDatabase;

        public PolicyRepository(EventDatabase eventDatabase)
        {
            _eventDatabase = eventDatabase ?? throw new ArgumentNullException(nameof(eventDatabase));
        }

        /// <summary>
        /// Rejects a null record and an empty JWT or ETag before opening a connection. On success
        /// it returns the id SQLite assigned to the new row.
        /// </summary>
        public int AddRecord(PolicyRecord record)
        {
            int rowId = -1;

            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (string.IsNullOrEmpty(record.PolicyJwt))
            {
                throw new System.ArgumentException("Cannot cache a null/empty JWT");
            }

            if (string.IsNullOrEmpty(record.ETag))
            {
                throw new System.ArgumentException("Cannot cache a null/empty etag");
            }

            using (var connection = _eventDatabase.GetConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                    INSERT INTO policy_history (
                        policy_jwt, cache_time, etag
                    ) VALUES (
                        @PolicyJWt, @CacheTime, @ETag
                    );";
                    command.Parameters.AddWithValue("@CacheTime", TimeTools.ToString(record.CacheDate));
                    command.Parameters.AddWithValue("@PolicyJWt", record.PolicyJwt);
                    command.Parameters.AddWithValue("@ETag", record.ETag);
                    command.ExecuteNonQuery();
                }

                // LastInsertRowId is per connection, so reading it on the connection that just
                // inserted gives this insert's id. The cast narrows it from long to int.
                rowId = (int)connection.LastInsertRowId;
            }

            return rowId;
        }

        /// <summary>
        /// Returns the row with the highest id, or null when the table is empty. A NULL cache_time
        /// throws instead of yielding a record.
        /// </summary>
        public PolicyRecord GetMostRecentRecord()
        {
            using (var connection = _eventDatabase.GetConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                       SELECT internal_id, policy_jwt, cache_time, etag
                       FROM policy_history
                       ORDER BY internal_id DESC
                       LIMIT 1;";

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new PolicyRecord()
                        {
                            InternalId = reader.GetInt32(0),
                            PolicyJwt = reader.SafeGetString(1),
                            CacheDate = reader.SafeGetDateTime(2) ?? throw new System.InvalidOperationException("Failed to get date from record"),
                            ETag = reader.SafeGetString(3)
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns at most the 20 newest policy rows, newest first, despite the method's name.
        /// </summary>
        public IEnumerable<PolicyRecord> GetSyncHistory()
        {
            var list = new List<PolicyRecord>();
            using (var connection = _eventDatabase.GetConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"
                       SELECT internal_id, policy_jwt, cache_time, etag
                       FROM policy_history
                       ORDER BY internal_id DESC
                       LIMIT 20;";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new PolicyRecord()
                        {
                            InternalId = reader.GetInt32(0),
                            PolicyJwt = reader.SafeGetString(1),
                            CacheDate = reader.SafeGetDateTime(2) ?? throw new System.InvalidOperationException("Failed to get date from record"),
                            ETag = reader.SafeGetString(3)
                        });
                    }
                }
            }

            return list;
        }

        public class PolicyRecord
        {

            public PolicyRecord()
            {
            }

            /// <summary>
            /// Stamps CacheDate with the current UTC time. InternalId stays 0 until the row is read
            /// back from the database.
            /// </summary>
            public PolicyRecord(string jwt, string etag)
            {
                PolicyJwt = jwt;
                ETag = etag;
                CacheDate = DateTime.UtcNow;
            }

            public int InternalId { get; set; }
            public string PolicyJwt { get; set; }
            public string ETag { get; set; }
            public DateTime CacheDate { get; set; }
        }

        /// <summary>
        /// Serializes this repository instance itself, with indentation, through JsonTools.
        /// </summary>
        public string GetSafePrettyJson()
        {
            return JsonTools.Serialize(this, true);
        }

    }
}
