/*
 * Owns the single SQLite database file and connection used by the messaging table classes. The
 * constructor builds a per-user path under local application data and creates the folder and file
 * when they are missing. It then builds a connection but does not open it. IsTableExists,
 * ExecuteNonQuery, ExecuteQuery and GetCount each lock that one connection, open it, run the
 * command on it and close it in finally. As a result, calls from several threads run one at a
 * time, and no connection stays open between calls.
 */
using GenericMessagingAddin.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    public class MessagingDatabase
    {
        /// <summary>
        /// If the constructor throws, Lazy's default thread-safe mode caches the exception and
        /// every later GetInstance call rethrows it.
        /// </summary>
        private static readonly Lazy<MessagingDatabase> Instance = new Lazy<MessagingDatabase>(() => new MessagingDatabase());
        const string DBNAME = "MessagingHistory.sqlite";
        private readonly string _dbPath;
        private SQLiteConnection _connection;

        private MessagingDatabase()
        {
            // The resulting connection string has the form Data Source =
            // <folder>\MessagingHistory.sqlite; Version = 3;.
            this._dbPath = PathToDatabaseDir;
            this.ConnectionString = $"Data Source = {_dbPath}\\{DBNAME}; Version = 3;";
            // The file step must come first, because InitializeConnection checks the
            // IsDbFileExists flag that CreateDBfile sets.
            this.CreateDBfile();
            this.InitializeConnection();
        }

        // Creates and open connection.
        private void InitializeConnection()
        {
            // When the file flag or the connection string is missing, _connection stays unset and
            // only a warning is logged.
            if ( !this.IsDbFileExists || string.IsNullOrWhiteSpace(this.ConnectionString))
            {
                Logger.Warn($"{nameof(MessagingDatabase)} : DB Connection failed. IsDBFileExists: {IsDbFileExists}");
                return;
            }

            // The connection is only constructed here; each data method opens and closes it per
            // call.
            this._connection = new SQLiteConnection(this.ConnectionString);
            Logger.Info($"{nameof(MessagingDatabase)} : DB Connection successfully created.");
        }

        // Creates the database file.
        private void CreateDBfile()
        {
            // The flag starts false and becomes true once the file exists; if CreateFile throws,
            // the exception leaves the constructor.
            this.IsDbFileExists = false;

            if (!Directory.Exists(this._dbPath))
            {
                DirectoryHelper.CreateDirectory(this._dbPath);
                Logger.Info($"{nameof(MessagingDatabase)} : Action history DB path has successfully created.");
            }

            if (!File.Exists(Path.Combine(this._dbPath, DBNAME)))
            {
                // CreateFile writes an empty database, so the tables are added later by each table
                // class's CreateTable.
                SQLiteConnection.CreateFile(Path.Combine(this._dbPath, DBNAME));

                this.IsDbFileExists = true;

                Logger.Info($"{nameof(MessagingDatabase)} : Action history database successfully created.");
            }
            else
            {
                this.IsDbFileExists = true;

                Logger.Info($"{nameof(MessagingDatabase)} : Action history database already exists.");
            }
        }

        public static MessagingDatabase GetInstance()
        {
            return Instance.Value;
        }

        public bool IsDbFileExists { get; set; }

        public string ConnectionString { get; set; }

        public bool IsTableExists(string tableName)
        {
            // Locking the connection object makes all database calls made through this singleton
            // run one after another.
            lock (_connection)
            {
                try
                {
                    if (_connection.State == ConnectionState.Closed)
                    {
                        _connection.Open();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(_connection))
                    {
                        cmd.CommandText = "SELECT Count(*) FROM sqlite_master WHERE type = 'table' AND name COLLATE nocase = @nameOfTable";
                        cmd.Parameters.Add(new SQLiteParameter("@nameOfTable", tableName));

                        // sqlite_master holds one row per schema object, so a matching table name
                        // gives a count of 1 and a missing one gives 0; the name comparison
                        // ignores case.
                        int count = Convert.ToInt16(cmd.ExecuteScalar());

                        if (count > 0)
                        {
                            return true;
                        }

                        return false;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (_connection.State == ConnectionState.Open)
                    {
                        _connection.Close();
                    }
                }
            }
        }

        public void ExecuteNonQuery(SQLiteCommand cmd)
        {
            lock (_connection)
            {
                try
                {
                    if (_connection.State == ConnectionState.Closed)
                    {
                        _connection.Open();
                    }

                    // Callers build commands without a connection, and this shared one is attached
                    // here; disposing the command stays with the caller.
                    cmd.Connection = _connection;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (_connection.State == ConnectionState.Open)
                    {
                        _connection.Close();
                    }
                }
            }

        }

        public DataTable ExecuteQuery(SQLiteCommand cmd)
        {
            lock (_connection)
            {
                try
                {
                    if (_connection.State == ConnectionState.Closed)
                    {
                        _connection.Open();
                    }

                    cmd.Connection = _connection;

                    DataTable outPutDT = new DataTable();

                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        // DataTable.Load reads all rows before finally closes the connection, so
                        // the returned table stays usable afterwards.
                        outPutDT.Load(dr);
                        dr.Close();
                    }

                    return outPutDT;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (_connection.State == ConnectionState.Open)
                    {
                        _connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first column of the first result row as an Int32, and returns 0 when the query
        /// yields no row.
        /// </summary>
        public int GetCount(SQLiteCommand cmd)
        {
            lock (_connection)
            {
                SQLiteDataReader dr = null;

                try
                {
                    if (_connection.State == ConnectionState.Closed)
                    {
                        _connection.Open();
                    }

                    cmd.Connection = _connection;
                    int count = 0;

                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        count = dr.GetInt32(0);
                    }

                    dr.Close();

                    return count;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // Closes the reader if an exception skipped the Close in try, and does so
                    // before the connection is closed.
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                    }

                    if (_connection.State == ConnectionState.Open)
                    {
                        _connection.Close();
                    }
                }
            }
        }

        private string PathToDatabaseDir
        {
            get
            {
                // Joins the local application data folder with a fixed chain of subfolders that
                // ends in GenericMessagingAddin\db.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Evritra\Vantage\AddinData\", "GenericMessagingAddin", @"db");
            }
        }

    }
}
