/*
 * Owns the telemetry SQLite database file in the add-in config folder. On first use it creates
 * that folder with admin-only access, opens one shared read-write connection lazily, and caches
 * one table broker per TableType. Most public methods go through Init and do nothing, or return
 * null, when the folder cannot be set up. CleanData and TryQuit reach only brokers already cached,
 * and Vacuum runs under SqliteTableBroker.DbOperationLock.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.FileSystemUtil;
using Common.Model.Sql;
using System;

namespace Common.Utils
{
    public class SqliteDbBroker : ISqliteDbBroker
    {

        private readonly string _dbName;
        private readonly string _dBFolderPath;
        private readonly string _connectString;
        /// <summary>
        /// Only ever changes from false to true, so a failed Init is tried again on the next call.
        /// </summary>
        private bool _init = false;


        private SQLiteConnection _readwriteConnection;


        /// <summary>
        /// Guarded by locking on the dictionary itself, and holds a broker only after that broker's
        /// Init succeeded.
        /// </summary>
        private readonly Dictionary<TableType, ISqliteTableBroker> _metricsEventTables = new Dictionary<TableType, ISqliteTableBroker>();

        public SqliteDbBroker()
        {
            // The database file name comes from the Ioc string value "dbName", inside a
            // GenericTelemetryAddin subfolder.
            _dbName = Ioc.GetStringValue("dbName");
            _dBFolderPath = Path.Combine(VantageConfigUtil.AddinConfigRoot, "GenericTelemetryAddin");
            var dbPath = Path.Combine(_dBFolderPath, _dbName);
            _connectString = $"Data Source={dbPath}";

        }



        public ISqliteTableBroker GetTableBroker(TableType tableType)
        {
            if (!Init())
            {
                return null;
            }

            lock (_metricsEventTables)
            {
                if (_metricsEventTables.ContainsKey(tableType))
                {
                    return _metricsEventTables[tableType];
                }


                var broker = new SqliteTableBroker(this, tableType);

                // A broker whose Init fails is not cached, so the next request for that table
                // builds and initializes a new one.
                if (broker.Init())
                {
                    _metricsEventTables[tableType] = broker;
                    return broker;
                }
            }

            return null;
        }

        /// <summary>
        /// Only tables already requested through GetTableBroker are cleaned; tables never requested
        /// are left untouched.
        /// </summary>
        public void CleanData(long remainSeconds)
        {
            if (!Init())
            {
                return;
            }

            lock (_metricsEventTables)
            {
                foreach (var tableBroker in _metricsEventTables.Values)
                {
                    tableBroker.CleanData(remainSeconds);
                }
            }
        }

        public void TryQuit()
        {
            if (!Init())
            {
                return;
            }

            lock (_metricsEventTables)
            {
                foreach (var tableBroker in _metricsEventTables.Values)
                {
                    tableBroker.TryQuit();
                }
            }
        }

        public SQLiteConnection GetReadWriteConnection()
        {
            // Init locks the same object, and C# monitors are reentrant, so calling it while
            // holding this lock does not deadlock.
            lock (this)
            {
                if (_readwriteConnection != null)
                {
                    return _readwriteConnection;
                }

                if (!Init())
                {
                    return null;
                }

                // If opening fails, the field stays null and the next call tries to open a
                // connection again.
                _readwriteConnection = CreateConnection();

                return _readwriteConnection;
            }
        }

        /// <summary>
        /// Returns the file size in bytes, -1 when the file does not exist, or -2 when reading file
        /// info throws.
        /// </summary>
        public long GetDbSize()
        {
            try
            {
                var fileInfo = new FileInfo(Path.Combine(_dBFolderPath, _dbName));

                if (fileInfo.Exists)
                {
                    return fileInfo.Length;
                }

                return -1;
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// Asking for the reports also creates and caches any missing table brokers. If any one of
        /// the three is unavailable, the whole report is null.
        /// </summary>
        public DBStaticsReport GetTableReport()
        {
            var normalTable = GetTableBroker(TableType.NormalEventTable)?.GetStaticsReport();
            var enforcedTable = GetTableBroker(TableType.EnforcedEventTable)?.GetStaticsReport();
            var fullPackageTable = GetTableBroker(TableType.EnforcedFullPackageEventTable)?.GetStaticsReport();

            if (normalTable == null || enforcedTable == null || fullPackageTable == null)
            {
                return null;
            }

            return new DBStaticsReport
            {
                NormalEventTable = normalTable,
                EnforcedEventTable = enforcedTable,
                EnforcedFullPackageEventTable = fullPackageTable,
            };
        }

        public void CleanOutdatedData()
        {
            GetTableBroker(TableType.NormalEventTable)?.CleanOutdatedRows();
            GetTableBroker(TableType.EnforcedEventTable)?.CleanOutdatedRows();
            GetTableBroker(TableType.EnforcedFullPackageEventTable)?.CleanOutdatedRows();
        }

        /// <summary>
        /// VACUUM rebuilds the database file to reclaim free pages. It returns false when no
        /// connection is available or the command throws.
        /// </summary>
        public bool Vacuum()
        {
            var connection = GetReadWriteConnection();

            if (connection == null)
            {
                return false;
            }

            lock (SqliteTableBroker.DbOperationLock)
            {
                using (var command = new SQLiteCommand("VACUUM", connection))
                {
                    try
                    {
                        command.ExecuteNonQuery();
                        Logger.Info("succeed to run vacuum command");

                        return true;
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Failed to run vacuum command " + e.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A connection that fails to open is disposed and null is returned, so callers never get a
        /// connection that is not open.
        /// </summary>
        private SQLiteConnection CreateConnection()
        {
            var connection = new SQLiteConnection(_connectString);
            try
            {
                connection.Open();
                Logger.Info("Open sql connection");

                return connection;
            }
            catch (Exception e)
            {
                Logger.Error("create connection failed:$" + e.Message);
                connection.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Creates the protected folder once. If creation fails it returns false and leaves _init
        /// unset.
        /// </summary>
        private bool Init()
        {
            lock (this)
            {
                if (!_init)
                {
                    //The dbfolder contains sensitive data
                    if (!SystemSecureFolder.CreateFolderWithAdminAccessOnly(_dBFolderPath))
                    {
                        Logger.Error("The db was not setup correctly");
                        return false;

                    }
                    Logger.Info("Created the protected data folder");
                    _init = true;
                }
            }

            return _init;
        }
    }
}
