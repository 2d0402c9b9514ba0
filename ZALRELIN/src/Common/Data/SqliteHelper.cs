/*
 * Wraps one SQLite connection to a database file and offers query, scalar, reader, batch and
 * transaction helpers, plus updates driven by data adapters. The main constructor reads the file
 * header to tell whether an existing file is plain. If it is plain and a password is supplied, the
 * constructor reopens the file and applies that password. Most commands pass through
 * PrepareCommand, which binds them to the shared connection and opens it when needed. Table
 * updates cache one DataTableSerializer per table name, so each adapter, its generated commands
 * and its DataTable are reused until Dispose releases them along with the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace ZALRELIN.Common.Data
{
    public sealed class SqliteHelper : IDisposable
    {
        /// <summary>
        /// Plain-text header at the start of an unencrypted SQLite 3 file; IsEncryptedDB compares
        /// the first 15 characters of the file with it.
        /// </summary>
        private const string Version_3 = "SQLite format 3";
        /// <summary>
        /// Shared by every helper method; it is opened on first use and set to null by Dispose.
        /// </summary>
        private SQLiteConnection connection;
        /// <summary>
        /// Records whether the file existed when the probing constructor ran; the date-format
        /// constructor sets it to true without checking.
        /// </summary>
        private bool exists;
        /// <summary>
        /// Keyed by the tableName argument, which may be a bare table name or a full select;
        /// GetSerializer and CheckAddTableAdapter look entries up here, and Dispose sets the field
        /// to null.
        /// </summary>
        private Dictionary<string, DataTableSerializer> tables = new Dictionary<string, DataTableSerializer>();
        /// <summary>
        /// Groups a cached DataTable, the adapter that fills and updates it, and the DataSerializer
        /// bound to that table's schema.
        /// </summary>
        private class DataTableSerializer
        {
            public DataTable table;
            public SQLiteDataAdapter dataAdapter;
            public ZALRELIN.Serialization.DataSerializer serializer;
            /// <summary>
            /// Disposes and clears the table and the adapter; the serializer reference is left in
            /// place.
            /// </summary>
            public void Dispose()
            {
                this.table.Dispose();
                this.table = null;
                this.dataAdapter.Dispose();
                this.dataAdapter = null;
            }
        }
        /// <summary>
        /// Makes up to two passes. A pass with no exception breaks out. An SQLiteException with
        /// NotADb and a non-empty password reopens the file through OpenAndSetPassword and moves to
        /// the next pass; any other SQLiteException is rethrown. Other exceptions sleep 200 ms and
        /// retry once, then rethrow on the last pass.
        /// </summary>
        public SqliteHelper(string src, string password, bool pooling)
        {
            for (int attempts = 2, i = 0; i < attempts; i++)
            {
                try
                {
                    // The header probe also fills exists; a missing or unreadable file counts as
                    // not encrypted.
                    bool encrypted = IsEncryptedDB(src, out this.exists);
                    if (!this.exists)
                    {
                        // A file that does not exist yet gets no password in the connection
                        // string, so SQLite creates it without one.
                        password = string.Empty;
                    }
                    SQLiteConnectionStringBuilder connectionstrb = new SQLiteConnectionStringBuilder
                    {
                        DataSource = src
                    };
                    if (!string.IsNullOrEmpty(password))
                    {
                        connectionstrb.Password = password;
                    }
                    connectionstrb.Pooling = pooling;
                    // Only builds the connection; it is opened by the first command that runs.
                    this.connection = new SQLiteConnection(connectionstrb.ToString());
                    // Existing plain file with a password requested: the plain connection is
                    // replaced by one from OpenAndSetPassword, which opens the file and calls
                    // ChangePassword with that password.
                    if (this.exists && !encrypted && !string.IsNullOrEmpty(password))
                    {
                        this.connection.Close();
                        this.connection = OpenAndSetPassword(src, password, pooling);
                    }
                }
                catch (SQLiteException sqliteEx)
                {
                    // With a NotADb code and a password given, the file goes through
                    // OpenAndSetPassword; if this was the first pass, the loop then runs once more
                    // from the header probe.
                    if (sqliteEx.ResultCode == SQLiteErrorCode.NotADb && !string.IsNullOrEmpty(password))
                    {
                        this.connection = OpenAndSetPassword(src, password, pooling);
                    }
                    else
                    {
                        throw;
                    }
                    continue;
                }
                catch (System.Exception)
                {
                    // Rethrows only on the last pass; an earlier pass sleeps 200 ms and tries
                    // again.
                    if (i >= attempts - 1)
                    {
                        throw;
                    }
                    System.Threading.Thread.Sleep(200);
                    continue;
                }
                // Reached only when a pass finished without throwing.
                break;
            }
        }
        /// <summary>
        /// No password and no pooling, going through the probing constructor.
        /// </summary>
        public SqliteHelper(string src) : this(src, string.Empty, false)
        {
        }
        public SqliteHelper(string src, SQLiteDateFormats dateTimeFormat, DateTimeKind dateTimeKind) : this(src, dateTimeFormat, dateTimeKind, SQLiteJournalModeEnum.Default)
        {
        }
        /// <summary>
        /// Skips the header probe, so exists is simply set to true. FailIfMissing makes opening a
        /// missing file fail instead of creating it. Pooling is off, and the date format, date kind
        /// and journal mode come from the arguments.
        /// </summary>
        public SqliteHelper(string src, SQLiteDateFormats dateTimeFormat, DateTimeKind dateTimeKind, SQLiteJournalModeEnum journalMode)
        {
            this.exists = true;
            SQLiteConnectionStringBuilder connectionstrb = new SQLiteConnectionStringBuilder
            {
                DataSource = src,
                Pooling = false,
                FailIfMissing = true,
                DateTimeFormat = dateTimeFormat,
                DateTimeKind = dateTimeKind,
                JournalMode = journalMode
            };
            this.connection = new SQLiteConnection(connectionstrb.ToString());
        }
        /// <summary>
        /// Passes false, so the finalizer releases nothing; only an explicit Dispose or Close frees
        /// the cache and the connection.
        /// </summary>
        ~SqliteHelper()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void Close()
        {
            this.Dispose();
        }
        /// <summary>
        /// When disposing, disposes each cached serializer and then closes and disposes the
        /// connection. Both fields are nulled, so a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Dictionary<string, DataTableSerializer> dictionary = this.tables;
                if (dictionary != null)
                {
                    foreach (KeyValuePair<string, DataTableSerializer> current in dictionary)
                    {
                        current.Value.Dispose();
                    }
                    this.tables = null;
                }
                SQLiteConnection conn = this.connection;
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    this.connection = null;
                }
            }
        }
        /// <summary>
        /// Returns true only when the file exists, is longer than the 15-character header, and its
        /// first 15 characters differ from the plain header. A mismatch is taken to mean encrypted.
        /// exists reports File.Exists even when the read then fails.
        /// </summary>
        public static bool IsEncryptedDB(string path, out bool exists)
        {
            if (exists = File.Exists(path))
            {
                try
                {
                    // FileShare.ReadWrite lets the probe read a file that another handle already
                    // has open for writing.
                    using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // A file of 15 bytes or fewer, including an empty new file, skips the
                        // comparison and counts as not encrypted.
                        if (fs.Length > Version_3.Length)
                        {
                            BinaryReader br = new BinaryReader(fs, System.Text.Encoding.UTF8);
                            // Decodes 15 characters as UTF-8; a plain SQLite file yields exactly
                            // "SQLite format 3" and therefore returns false.
                            char[] chars = br.ReadChars(Version_3.Length);
                            string dbVersion = new string(chars);
                            return !string.Equals(dbVersion, Version_3);
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // Missing file, too-short file or any read error: treated as not encrypted.
            return false;
        }
        /// <summary>
        /// Builds the connection string with the password, opens the connection, and calls
        /// ChangePassword with the same password. The connection is returned already open; the
        /// constructor stores it as the shared connection.
        /// </summary>
        private static SQLiteConnection OpenAndSetPassword(string src, string password, bool pooling)
        {
            SQLiteConnectionStringBuilder connectionstrb = new SQLiteConnectionStringBuilder
            {
                DataSource = src
            };
            if (!string.IsNullOrEmpty(password))
            {
                connectionstrb.Password = password;
            }
            connectionstrb.Pooling = pooling;
            SQLiteConnection conn = new SQLiteConnection(connectionstrb.ToString());
            conn.Open();
            conn.ChangePassword(password);
            return conn;
        }
        /// <summary>
        /// Throws DataException once Dispose has nulled the connection. Otherwise it binds the
        /// command with a 30-second timeout and opens the connection if it is closed, including
        /// after a reader has closed it.
        /// </summary>
        private void PrepareCommand(SQLiteCommand cmd, string cmdText, params SQLiteParameter[] p)
        {
            if (this.connection != null)
            {
                // Clearing first matters when one command object is reused across statements, as
                // the transaction methods do.
                cmd.Parameters.Clear();
                cmd.Connection = this.connection;
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 30;
                if (p != null)
                {
                    cmd.Parameters.AddRange(p);
                }
                if (this.connection.State != ConnectionState.Open)
                {
                    this.connection.Open();
                }
            }
            else
            {
                throw new DataException("DBConnect invalid");
            }
        }
        /// <summary>
        /// Runs under a lock on this helper and fills a new DataTable that the caller owns. A query
        /// with no rows still returns a table with its columns.
        /// </summary>
        public DataTable ExecuteDataTable(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    this.PrepareCommand(cmd, cmdText, p);
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    DataTable dataTable = new DataTable();
                    da.Fill(dataTable);
                    return dataTable;
                }
            }
        }
        public DataTable ExecuteDataTable(string cmdText)
        {
            // The null argument arrives as a null params array, which PrepareCommand skips.
            return this.ExecuteDataTable(cmdText, null);
        }
        /// <summary>
        /// Fills a temporary table, maps its rows to T with a new DataSerializer, and disposes the
        /// table before returning the list.
        /// </summary>
        public List<T> ExecuteDataList<T>(string cmdText, params SQLiteParameter[] p)
        {
            List<T> result;
            using (DataTable table = this.ExecuteDataTable(cmdText, p))
            {
                if (table != null)
                {
                    ZALRELIN.Serialization.DataSerializer dtSerializer = new ZALRELIN.Serialization.DataSerializer(typeof(T), table);
                    result = dtSerializer.Deserialize<T>();
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }
        public List<T> ExecuteDataList<T>(string cmdText)
        {
            return this.ExecuteDataList<T>(cmdText, null);
        }
        /// <summary>
        /// Returns the first mapped row, or default(T) when there are no rows (null for reference
        /// types).
        /// </summary>
        public T ExecuteDataItem<T>(string cmdText, params SQLiteParameter[] p)
        {
            List<T> list = this.ExecuteDataList<T>(cmdText, p);
            T result;
            if (list != null && list.Count > 0)
            {
                result = list[0];
            }
            else
            {
                result = default(T);
            }
            return result;
        }
        public T ExecuteDataItem<T>(string cmdText)
        {
            return this.ExecuteDataItem<T>(cmdText, null);
        }
        /// <summary>
        /// Unboxes column 0 of each row straight to T. T must therefore be exactly the stored
        /// value's type, because unboxing does no conversion. A DBNull cell also fails the cast
        /// when T is a value type.
        /// </summary>
        public List<T> ExecuteList<T>(string cmdText, params SQLiteParameter[] p)
        {
            List<T> list = new List<T>();
            using (DataTable dataTable = this.ExecuteDataTable(cmdText, p))
            {
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        list.Add((T)row[0]);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// A tableName that does not start with "select" becomes "select * from name limit 0",
        /// which reads the schema with no rows; a full select is used as it is. The insert command
        /// is always generated. Delete and update are attempted and only logged if generation
        /// fails, for example when there is no primary key, so those commands may stay unset.
        /// </summary>
        private SQLiteDataAdapter AddTableAdapter(string tableName)
        {
            string query = tableName;
            if (!query.StartsWith("select", StringComparison.OrdinalIgnoreCase))
            {
                query = string.Format("select * from {0} limit 0", tableName);
            }
            SQLiteCommand cmd = new SQLiteCommand(query, this.connection);
            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
            SQLiteCommandBuilder cmdBuilder = new SQLiteCommandBuilder(da);
            // OverwriteChanges makes generated update and delete commands match rows by key
            // columns only. SetAllValues false makes updates write only changed columns.
            cmdBuilder.ConflictOption = ConflictOption.OverwriteChanges;
            cmdBuilder.SetAllValues = false;
            // The argument true names the generated parameters after the columns.
            da.InsertCommand = cmdBuilder.GetInsertCommand(true);
            try
            {
                da.DeleteCommand = cmdBuilder.GetDeleteCommand(true);
                da.UpdateCommand = cmdBuilder.GetUpdateCommand(true);
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine("Build Command Error: ", ex);
            }
            return da;
        }
        /// <summary>
        /// Returns the cached adapter when there is one; otherwise it builds a fresh adapter that
        /// is not added to the cache.
        /// </summary>
        private SQLiteDataAdapter CheckAddTableAdapter(string tableName, Type objType)
        {
            DataTableSerializer serializer;
            return this.tables.TryGetValue(tableName, out serializer) ? serializer.dataAdapter : this.AddTableAdapter(tableName);
        }
        /// <summary>
        /// On a hit, clears the rows of the cached table so the next write starts empty. On a miss,
        /// it builds the adapter and fills a new table to get its schema (no rows for a bare table
        /// name). It then binds a DataSerializer for objType and caches the bundle. Later calls
        /// with the same name keep the first objType.
        /// </summary>
        private DataTableSerializer GetSerializer(string tableName, Type objType)
        {
            DataTableSerializer serializer;
            if (this.tables.TryGetValue(tableName, out serializer))
            {
                serializer.table.Clear();
            }
            else
            {
                serializer = new DataTableSerializer();
                serializer.dataAdapter = this.AddTableAdapter(tableName);
                serializer.table = new DataTable();
                serializer.dataAdapter.Fill(serializer.table);
                serializer.serializer = new ZALRELIN.Serialization.DataSerializer(objType, serializer.table);
                this.tables.Add(tableName, serializer);
            }
            return serializer;
        }
        /// <summary>
        /// Opens the connection if needed and sends the table's added, modified and deleted rows
        /// through the adapter. Returns the number of rows affected, or 0 after logging if Update
        /// throws. Unlike the Execute methods, it takes no lock.
        /// </summary>
        public int UpdateDataTable(string tableName, DataTable table)
        {
            SQLiteDataAdapter da = this.CheckAddTableAdapter(tableName, null);
            if (this.connection.State != ConnectionState.Open)
            {
                this.connection.Open();
            }
            int result;
            try
            {
                result = da.Update(table);
            }
            catch (System.Exception ex)
            {
                Loger.Write("UpdateTableByDataItem error: ", ex);
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Same as the table overload, but only the given rows are sent; any row left unchanged is
        /// skipped by the adapter.
        /// </summary>
        public int UpdateDataTable(string tableName, DataRow[] rows)
        {
            SQLiteDataAdapter da = this.CheckAddTableAdapter(tableName, null);
            if (this.connection.State != ConnectionState.Open)
            {
                this.connection.Open();
            }
            int result;
            try
            {
                result = da.Update(rows);
            }
            catch (System.Exception ex)
            {
                Loger.Write("UpdateTableByDataItem error:", ex);
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Wraps the single row in an array for the overload above.
        /// </summary>
        public int UpdateDataTable(string tableName, DataRow row)
        {
            return this.UpdateDataTable(tableName, new DataRow[]
            {
                row
            });
        }
        /// <summary>
        /// With no original object, the object type is taken from currentData.
        /// </summary>
        public int UpdateTableByDataItem(string tableName, ZALRELIN.Device.DataItemState itemState, object currentData)
        {
            return this.UpdateTableByDataItem(tableName, itemState, null, currentData);
        }
        /// <summary>
        /// Takes the object type from originalData, or else from currentData (null if both are
        /// null). It passes both objects and itemState to the cached serializer, then sends the
        /// cached table through the adapter. Returns the number of rows affected, or 0 after
        /// logging on failure.
        /// </summary>
        public int UpdateTableByDataItem(string tableName, ZALRELIN.Device.DataItemState itemState, object originalData, object currentData)
        {
            Type type = null;
            if (originalData != null)
            {
                type = originalData.GetType();
            }
            else
            {
                if (currentData != null)
                {
                    type = currentData.GetType();
                }
            }
            DataTableSerializer serializer = this.GetSerializer(tableName, type);
            serializer.serializer.Serialize(originalData, currentData, itemState);
            if (this.connection.State != ConnectionState.Open)
            {
                this.connection.Open();
            }
            int result;
            try
            {
                result = serializer.dataAdapter.Update(serializer.table);
            }
            catch (System.Exception ex)
            {
                Loger.Write("UpdateTableByDataItem error:", ex);
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// GetSerializer clears the cached table, and its serializer builds a DataTable from
        /// dataList; that table is then sent through the adapter found by UpdateDataTable.
        /// </summary>
        public int UpdateDataList<T>(string tableName, IList<T> dataList)
        {
            DataTableSerializer serializer = this.GetSerializer(tableName, typeof(T));
            DataTable table = serializer.serializer.Serialize<T>(dataList);
            return this.UpdateDataTable(tableName, table);
        }
        /// <summary>
        /// Runs a single statement under the lock and returns its affected-row count.
        /// </summary>
        public int ExecuteNonQuery(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    this.PrepareCommand(cmd, cmdText, p);
                    return cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Runs every statement in one transaction, binding the same parameter set to each one.
        /// Returns the sum of affected rows, or -1 after logging and rolling back if any statement
        /// throws. An empty array commits nothing and returns 0.
        /// </summary>
        public int ExecuteNonQuery(string[] cmdTexts, params SQLiteParameter[] p)
        {
            lock (this)
            {
                int count = 0;
                if (this.connection.State != ConnectionState.Open)
                {
                    this.connection.Open();
                }
                SQLiteTransaction trans = this.connection.BeginTransaction();
                try
                {
                    foreach (string cmdText in cmdTexts)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            cmd.Transaction = trans;
                            this.PrepareCommand(cmd, cmdText, p);
                            count += cmd.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
                catch (System.Exception ex)
                {
                    Loger.Write(ex);
                    trans.Rollback();
                    count = -1;
                }
                finally
                {
                    trans.Dispose();
                }
                return count;
            }
        }
        /// <summary>
        /// Fills a table from raw SQL, with no lock and no parameters. An error is logged, and
        /// whatever the table holds at that point is returned instead of an exception.
        /// </summary>
        public DataTable ExecuteQuery(string sql)
        {
            SQLiteDataAdapter adapter = null;
            DataTable table = new DataTable();
            try
            {
                using (SQLiteCommand cmd = this.connection.CreateCommand())
                {
                    if (this.connection.State != ConnectionState.Open)
                    {
                        this.connection.Open();
                    }
                    adapter = new SQLiteDataAdapter(sql, this.connection);
                    adapter.Fill(table);
                }
            }
            catch (System.Exception ex)
            {
                Loger.Write(ex);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }
            return table;
        }
        /// <summary>
        /// last_insert_rowid is per connection, so this reports the last insert made through this
        /// helper's connection.
        /// </summary>
        public long GetLastInsertRowId()
        {
            return this.ExecuteInt64Scalar("select last_insert_rowid() as newid");
        }
        public int ExecuteNonQuery(string cmdText)
        {
            return this.ExecuteNonQuery(cmdText, null);
        }
        /// <summary>
        /// CommandBehavior.CloseConnection makes closing the reader close the shared connection,
        /// which PrepareCommand reopens for the next command. The lock is released as soon as the
        /// reader is returned.
        /// </summary>
        public SQLiteDataReader ExecuteReader(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    this.PrepareCommand(cmd, cmdText, p);
                    return cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
        }
        /// <summary>
        /// Maps DBNull to null; a query that returns no row also yields null.
        /// </summary>
        public object ExecuteScalar(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    this.PrepareCommand(cmd, cmdText, p);
                    object val = cmd.ExecuteScalar();
                    if (val is DBNull)
                    {
                        return null;
                    }
                    return val;
                }
            }
        }
        public object ExecuteScalar(string cmdText)
        {
            return this.ExecuteScalar(cmdText, null);
        }
        /// <summary>
        /// DBNull was already mapped to null upstream, and Convert.ToInt32(null) returns 0, so a
        /// NULL or empty result gives 0. A value outside the int range throws OverflowException.
        /// </summary>
        public int ExecuteIntScalar(string cmdText, params SQLiteParameter[] p)
        {
            object val = this.ExecuteScalar(cmdText, p);
            int result;
            if (val is DBNull)
            {
                result = 0;
            }
            else
            {
                result = Convert.ToInt32(val);
            }
            return result;
        }
        /// <summary>
        /// A null or empty result likewise becomes 0L through Convert.ToInt64(null).
        /// </summary>
        public long ExecuteInt64Scalar(string cmdText)
        {
            object val = this.ExecuteScalar(cmdText, null);
            long result;
            if (val is DBNull)
            {
                result = 0L;
            }
            else
            {
                result = Convert.ToInt64(val);
            }
            return result;
        }
        /// <summary>
        /// A null or empty result becomes the empty string through Convert.ToString(null).
        /// </summary>
        public string ExecuteStringScalar(string cmdText)
        {
            object val = this.ExecuteScalar(cmdText, null);
            string result;
            if (val is DBNull)
            {
                result = string.Empty;
            }
            else
            {
                result = Convert.ToString(val);
            }
            return result;
        }
        /// <summary>
        /// Reads the data source back out of the connection string and checks the file on disk.
        /// Returns false if that throws, for example after Dispose has nulled the connection.
        /// </summary>
        public bool DataBaseExists
        {
            get
            {
                bool result;
                try
                {
                    string datafile = new SQLiteConnectionStringBuilder(this.connection.ConnectionString).DataSource;
                    result = File.Exists(datafile);
                }
                catch
                {
                    result = false;
                }
                return result;
            }
        }
        /// <summary>
        /// Counts sqlite_master entries of type table with the given name, which is bound as a
        /// parameter. Returns true when the count is at least one.
        /// </summary>
        public bool TableExists(string tableName)
        {
            return Convert.ToInt32(this.ExecuteScalar("SELECT COUNT(*) FROM sqlite_master where type='table' and name=@name", new SQLiteParameter[]
            {
                new SQLiteParameter("@name", tableName)
            })) > 0;
        }
        public bool ExecuteTransaction(string[] cmdArray)
        {
            return this.ExecuteTransaction(cmdArray, null);
        }
        /// <summary>
        /// Reuses one command for every statement inside a transaction. When ps is given, it
        /// supplies one parameter array per statement by index, and a ps shorter than cmdArray
        /// throws inside the try. Commits and returns true, or rolls back and returns false on any
        /// exception. A null cmdArray returns false without touching the connection.
        /// </summary>
        public bool ExecuteTransaction(string[] cmdArray, SQLiteParameter[][] ps)
        {
            bool result;
            if (cmdArray == null)
            {
                result = false;
            }
            else
            {
                lock (this)
                {
                    using (SQLiteCommand cmd = this.connection.CreateCommand())
                    {
                        if (this.connection.State != ConnectionState.Open)
                        {
                            this.connection.Open();
                        }
                        SQLiteTransaction trans = this.connection.BeginTransaction();
                        cmd.Transaction = trans;
                        try
                        {
                            for (int i = 0; i < cmdArray.Length; i++)
                            {
                                if (ps == null)
                                {
                                    this.PrepareCommand(cmd, cmdArray[i], null);
                                }
                                else
                                {
                                    this.PrepareCommand(cmd, cmdArray[i], ps[i]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            trans.Commit();
                            result = true;
                        }
                        catch
                        {
                            trans.Rollback();
                            result = false;
                        }
                        finally
                        {
                            trans.Dispose();
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Runs the same loop as ExecuteTransaction but leaves the transaction open and returns it,
        /// so the caller must commit or roll back and then dispose it. On failure it rolls back,
        /// disposes the transaction and rethrows. A null cmdArray returns null.
        /// </summary>
        public SQLiteTransaction Execute(string[] cmdArray, SQLiteParameter[][] ps)
        {
            SQLiteTransaction result;
            if (cmdArray == null)
            {
                result = null;
            }
            else
            {
                lock (this)
                {
                    using (SQLiteCommand cmd = this.connection.CreateCommand())
                    {
                        if (this.connection.State != ConnectionState.Open)
                        {
                            this.connection.Open();
                        }
                        SQLiteTransaction trans = this.connection.BeginTransaction();
                        cmd.Transaction = trans;
                        try
                        {
                            for (int i = 0; i < cmdArray.Length; i++)
                            {
                                if (ps == null)
                                {
                                    this.PrepareCommand(cmd, cmdArray[i], null);
                                }
                                else
                                {
                                    this.PrepareCommand(cmd, cmdArray[i], ps[i]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch
                        {
                            trans.Rollback();
                            trans.Dispose();
                            throw;
                        }
                        result = trans;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The value captured at construction; it is not rechecked against the disk.
        /// </summary>
        public bool Exists
        {
            get
            {
                return this.exists;
            }
        }
        /// <summary>
        /// The shared connection, or null after Dispose.
        /// </summary>
        public SQLiteConnection Connection
        {
            get
            {
                return this.connection;
            }
        }
    }
}
