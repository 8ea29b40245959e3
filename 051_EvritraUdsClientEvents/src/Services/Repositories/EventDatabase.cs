/*
 * Opens a local SQLite file and makes sure the schema the repositories need exists before any of
 * them run. The constructor checks its arguments and the parent directory, then initializes.
 * Initialization deletes a file that has grown past the size limit, creates the file if it is
 * missing, and creates the three tables. If schema setup fails with a SQLite error, it recreates
 * the file and tries exactly once more. After that, every caller gets its own freshly opened
 * connection from GetConnection.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Data.SQLite;
using System.IO;

namespace Evritra.Uds.ClientEvents.Services.Repositories
{
    public class EventDatabase
    {
        /// <summary>
        /// Timestamp pattern in which K writes the time-zone designator, so a stored value keeps
        /// its offset or UTC marker.
        /// </summary>
        public static readonly string DateTimeFormat = "yyyy-MM-ddTHH:mm:ssK";

        private readonly string _databasePath;
        private readonly string _connectionString;
        private readonly ILogger _logger;

        /// <summary>
        /// The logger is checked first. A null filePath yields a null directory, so it passes the
        /// directory check and is rejected at the assignment below. A bare file name has an empty
        /// directory, so the check is skipped and the path resolves against the current directory.
        /// </summary>
        public EventDatabase(string filePath, ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            var filePathDir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(filePathDir) && !Directory.Exists(filePathDir))
                throw new DirectoryNotFoundException($"The directory '{filePathDir}' does not exist.");

            _databasePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            // Every connection this class hands out, including those used for schema setup, is
            // built from this one string.
            _connectionString = $"Data Source={_databasePath};Version=3;";
            InitializeDatabase();
        }

        /// <summary>
        /// Runs during construction, so a database that cannot be created or set up makes the
        /// constructor throw.
        /// </summary>
        private void InitializeDatabase()
        {
            var file = new FileInfo(_databasePath);
            if (file.Exists)
            {
                // The limit is converted from megabytes to bytes using a long literal, so the
                // product cannot overflow int. With a limit of 50, the threshold is 52,428,800
                // bytes.
                var dbSizeMb = 1024L * 1024 * Constants.MaxDatabaseSizeInMB;
                if(file.Length > dbSizeMb)
                {
                    _logger.LogWarning($"Database size is larger than expected ({Constants.MaxDatabaseSizeInMB} MB).  Will delete it in case there is an issue");
                    // Deleting here makes the check below create a fresh, empty file, so all
                    // stored events, sync history and policies are lost.
                    file.Delete();
                }
            }

            // Rechecked instead of reusing file.Exists, because the file may have just been
            // deleted above.
            if (!File.Exists(_databasePath))
            {
                _logger.LogInformation($"Database file does not exist. Creating new database at {_databasePath}...");
                SQLiteConnection.CreateFile(_databasePath);
            }
            else
            {
                _logger.LogInformation($"Using datbase location {_databasePath}");
            }

            try
            {
                SetupDatabaseTablesIfNotExist();
            }
            catch (SQLiteException ex)
            {
                _logger.LogError($"Error setting up database. Perhaps the file is corrupt.  Will try to create again (1 time)... {ex.Message}");
                if (File.Exists(_databasePath))
                {
                    _logger.LogWarning($"Deleting DB file {_databasePath} ...");
                    File.Delete(_databasePath);
                }

                _logger.LogWarning($"Creating DB file {_databasePath} ...");
                SQLiteConnection.CreateFile(_databasePath);
                _logger.LogWarning($"Setting up DB schema {_databasePath}");
                // This is the single retry. If it throws again, the exception leaves the
                // constructor with nothing left to catch it.
                SetupDatabaseTablesIfNotExist();

                _logger.LogWarning($"ReCreated and setup db complete. {_databasePath}");

            }
        }

        /// <summary>
        /// Each statement uses IF NOT EXISTS, so running this against an existing file is harmless.
        /// It also means existing tables are never altered to match these definitions.
        /// </summary>
        private void SetupDatabaseTablesIfNotExist()
        {
            using (var connection = new SQLiteConnection(_connectionString))
            {
                connection.Open();

                // Table to store events
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS contextual_events (
                        internal_id INTEGER PRIMARY KEY AUTOINCREMENT,
                        recorded_at TEXT,
                        event TEXT,
                        context TEXT
                    );";
                    command.ExecuteNonQuery();
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS sync_history (
                        internal_id INTEGER PRIMARY KEY AUTOINCREMENT,
                        occured_at TEXT,
                        all_success INTEGER,
                        should_retry INTEGER,
                        last_synced_item INTEGER,
                        stats TEXT
                    );";
                    command.ExecuteNonQuery();
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS policy_history (
                        internal_id INTEGER PRIMARY KEY AUTOINCREMENT,
                        policy_jwt TEXT,
                        cache_time TEXT, 
                        etag TEXT
                    );";
                    command.ExecuteNonQuery();
                }

                
            }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it; the repositories do so
        /// with using blocks.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            var connection = new SQLiteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Forcing collection and waiting for finalizers lets connections that were never disposed
        /// release their handles. Clearing all pools then closes pooled ones, so the file is no
        /// longer held open afterwards.
        /// </summary>
        public void Close()
        {
            _logger.LogDebug("Closing database connection...");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SQLiteConnection.ClearAllPools();

        }
    }
}
