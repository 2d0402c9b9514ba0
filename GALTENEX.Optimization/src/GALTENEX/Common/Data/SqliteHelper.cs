/*
 * Wraps one SQLiteConnection and gives it a set of query, update and transaction helpers. Each
 * plain query goes through GetCommand or GetDataAdapter. These keep one cached command per
 * distinct SQL text in dataAdapters, replace its parameters when new ones are passed, and open the
 * connection on demand. Table writes follow a separate path: AddTableAdapter builds an adapter
 * with generated insert, update and delete commands, and GetSerializer caches it per table name in
 * tables with a DataSerializer, so UpdateDataList can turn objects into rows and push them through
 * adapter.Update. DisConnect disposes both caches and closes the connection, and it leaves the
 * helper reusable. Dispose also drops the caches and the connection.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Collections.Generic;
using GALTENEX.Common.Data;
using GALTENEX.Serialization;
using ZALRELIN.Serialization;
using System.Threading;
using GALTENEX.Optimization.IOS;
using System.IO;

namespace GALTENEX.Common.Data
{
    public sealed class SqliteHelper : IDisposable
    {
        /// <summary>
        /// Static, so one lock serializes opening and closing of the connections of every instance
        /// in the process, while the query methods lock only on their own instance.
        /// </summary>
        public static readonly object SyncRoot = new object();
        /// <summary>
        /// The plain-file header; IsEncryptedDB compares the first 15 characters of the file with
        /// it.
        /// </summary>
        private const string sqliteheader = "SQLite format 3";
        private SQLiteConnection connection;
        /// <summary>
        /// Set from File.Exists by the password constructor, forced to true by the date-format
        /// constructor, and left false when an existing connection is wrapped.
        /// </summary>
        private bool exists;
        /// <summary>
        /// The finalizer path calls Dispose(false), which does nothing, so cleanup of the
        /// connection and caches happens only through Dispose or Close.
        /// </summary>
        ~SqliteHelper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Close()
        {
            Dispose();
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisConnect();
                // After these are nulled, any query method would fail on the missing caches. A
                // disposed helper must not be reused, unlike one that was only passed to
                // DisConnect.
                dataAdapters = null;
                tables = null;
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }
        }

        /// <summary>
        /// Creates the database file through SQLiteConnection.CreateFile. Any exception is logged
        /// and turned into a false result instead of being thrown.
        /// </summary>
        public static bool CreateNewDB(string savepath)
        {
            bool res = true;
            try
            {

                SQLiteConnection.CreateFile(savepath);

            }
            catch (Exception ex)
            {
                res = false;
                Loger.WriteLine("CreateNewDB failed: " + ex, LogerLevel.Error);
            }
            return res;
        }

        /// <summary>
        /// 当文件不存在时，返回false，exists为false
        /// </summary>
        /// <param name="path"></param>
        /// <param name="exists"></param>
        /// <returns></returns>
        public static bool IsEncryptedDB(string path, out bool exists)
        {
            // The out parameter and the local both hold the existence check, so callers learn
            // whether the file exists even when the method returns false.
            bool dbExists = exists = File.Exists(path);
            if (dbExists)
                try
                {
                    using (FileStream sr = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The file must be strictly longer than the 15-character header. A file of
                        // 15 bytes or fewer, including an empty one just made by CreateNewDB,
                        // counts as not encrypted. Any mismatch in the first 15 characters, read
                        // as UTF-8, makes the result true.
                        if (sr.Length > sqliteheader.Length)
                            return !((new string(new BinaryReader(sr, Encoding.UTF8).ReadChars(sqliteheader.Length))) == sqliteheader);
                    }
                }
                catch (Exception)
                {
                    
                }
            // Reached for a missing file, a file that is too short, or any I/O error, which the
            // empty catch swallows.
            return false;
        }

        /// <summary>
        /// The cached state for one table name: an adapter with generated write commands, a
        /// schema-only DataTable filled from it, and a DataSerializer bound to that table.
        /// </summary>
        internal class DataTableSerializer : IDisposable
        {
            public DataTable table;

            public SQLiteDataAdapter dataAdapter;

            public DataSerializer serializer;

            public void Dispose()
            {
                table.Dispose();
                table = null;
                dataAdapter.Dispose();
                dataAdapter = null;
                serializer = null;
            }
        }

        /// <summary>
        /// Keyed by the table name or select text given to GetSerializer; filled only by
        /// GetSerializer and emptied by DisConnect.
        /// </summary>
        private Dictionary<string, DataTableSerializer> tables = new Dictionary<string, DataTableSerializer>();
        /// <summary>
        /// Keyed by exact SQL text, so the same text always reuses the same SQLiteCommand and
        /// adapter, while texts that differ only in spacing or case get separate entries.
        /// </summary>
        private Dictionary<string, CommandDataAdapter> dataAdapters = new Dictionary<string, CommandDataAdapter>();

        /// <summary>
        /// One cached command per SQL text, with a lazily built adapter and a schema-only table
        /// used as a template by FillTable.
        /// </summary>
        private class CommandDataAdapter : IDisposable
        {
            public SQLiteCommand Command;

            public SQLiteDataAdapter dataAdapter;

            public DataTable table;

            public CommandDataAdapter(SQLiteConnection connection, string commandText, params SQLiteParameter[] p)
            {
                Command = new SQLiteCommand(commandText, connection);
                Command.Parameters.Clear();
                Command.Connection = connection;
                Command.CommandText = commandText;
                // In seconds. It applies to every later run of this cached command.
                Command.CommandTimeout = 60;
                if (p != null) Command.Parameters.AddRange(p);
            }

            public void Dispose()
            {
                // Each field is cleared before its object is disposed, so a second Dispose call
                // skips the adapter and command.
                SQLiteDataAdapter da = dataAdapter;
                if (da != null)
                {
                    dataAdapter = null;
                    da.Dispose();
                }
                SQLiteCommand cmd = Command;
                if (cmd != null)
                {
                    Command = null;
                    cmd.Dispose();
                }
                if (table != null) table.Dispose();
            }

            /// <summary>
            /// Passing null leaves the previous parameters on the command. A parameterless overload
            /// that reuses the same SQL text therefore runs with whatever values the last call
            /// bound.
            /// </summary>
            public void UpdateParameters(params SQLiteParameter[] p)
            {
                if (p != null)
                {
                    Command.Parameters.Clear();
                    Command.Parameters.AddRange(p);
                }
            }

            /// <summary>
            /// On the first call, the cached table is filled, a copy with the data is returned, and
            /// the cached table is then cleared so only its schema is kept. Later calls fill a
            /// fresh Clone of that schema. Each call returns a new table that the caller may
            /// dispose; for example, with 3 matching rows, both paths return a 3-row table.
            /// </summary>
            public DataTable FillTable()
            {
                if (table == null)
                {
                    table = new DataTable();
                    DataAdapter.Fill(table);
                    DataTable res= table.Copy();
                    table.Clear();
                    table.AcceptChanges();
                    return res;
                }
                else
                {
                    DataTable res = table.Clone();
                    DataAdapter.Fill(res);
                    return res;
                }
            }

            /// <summary>
            /// Created on first use and bound to Command, so parameter changes made through
            /// UpdateParameters apply to later fills.
            /// </summary>
            public SQLiteDataAdapter DataAdapter
            {
                get
                {
                    if (dataAdapter == null)
                    {
                        dataAdapter = new SQLiteDataAdapter(Command);
                    }
                    return dataAdapter;
                }
            }
        }

        /// <summary>
        /// 用于COM
        /// </summary>
        /// <param name="src"></param>
        /// <param name="password"></param>
        public SqliteHelper(string src, string password, bool pooling)
        {
            // Makes at most two attempts. A non-SQLite exception on the first attempt waits 200 ms
            // and retries, and on the second it is rethrown. A SQLiteException is rethrown at once
            // unless it is a NotADb error and a password is set.
            const int TryMaxCount = 2;
            for (int i = 0; i < TryMaxCount; i++)
            {
                try
                {
                    // Checks whether the file starts with the plain SQLite header and records in
                    // the exists field whether it is present at all.
                    bool isEncrypt = IsEncryptedDB(src, out exists);
                    // With no file, the database is created without a password.
                    if (!exists) password = string.Empty;//文件不存在（第一次安装）则不设置密码
                    SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                    builder.DataSource = src;
                    if (!string.IsNullOrEmpty(password)) builder.Password = password;
                    builder.Pooling = pooling;
                    // Only builds the connection. Opening happens later through Open, or at once
                    // inside OpenAndSetPassword.
                    connection = new SQLiteConnection(builder.ToString());
                    // Reached only for an existing file that has the plain header while a password
                    // was supplied. The connection is replaced by one that is opened and then
                    // given the password.
                    if (exists && !isEncrypt && !string.IsNullOrEmpty(password))
                    {//老版本升级，数据库没加密，设置密码，需要重新打开，否则有时会失败
                        connection.Close();
                        connection = OpenAndSetPassword(src, password, pooling);
                    }
                }
                catch (SQLiteException ex)
                {
                    // A NotADb error with a password supplied is handled by opening through
                    // OpenAndSetPassword and going on to the next iteration. If that was the last
                    // iteration, the loop ends with that connection kept.
                    if (ex.ResultCode == SQLiteErrorCode.NotADb && !string.IsNullOrEmpty(password))//原来没有设置过密码
                    {
                        connection = OpenAndSetPassword(src, password, pooling);
                        continue;
                    }
                    else
                        throw;
                }
                catch(Exception)
                {
                    if (i >= TryMaxCount - 1)
                        throw;
                    Thread.Sleep(200);
                    continue;
                }
                // Reached only when the body finished without an exception, so a success ends the
                // retries.
                break;
            }
        }

        /// <summary>
        /// Builds a connection with the same settings as the constructor, opens it under SyncRoot,
        /// and calls ChangePassword with the given password before returning it open.
        /// </summary>
        private static SQLiteConnection OpenAndSetPassword(string src, string password, bool pooling)
        {//这里设置pooling可能会导致打开资源被占用，导致打开失败
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = src;
            if (!string.IsNullOrEmpty(password)) builder.Password = password;
            builder.Pooling = pooling;
            SQLiteConnection conn = new SQLiteConnection(builder.ToString());
            Open(conn);
            conn.ChangePassword(password);
            return conn;
        }

        /// <summary>
        /// Uses no password and no pooling, so the password branches in the main constructor are
        /// skipped.
        /// </summary>
        public SqliteHelper(string src)
            : this(src,string.Empty,false)
        {
        }



        public SqliteHelper(string src, SQLiteDateFormats dateTimeFormat, DateTimeKind dateTimeKind)
            : this(src, dateTimeFormat, dateTimeKind, SQLiteJournalModeEnum.Default)
        {
        }

        public SqliteHelper(string src, SQLiteDateFormats dateTimeFormat, DateTimeKind dateTimeKind, SQLiteJournalModeEnum journalMode)
        {
            // Not checked against the file system. Because FailIfMissing is set, a missing file
            // makes the later Open throw instead of creating a new file.
            exists = true;
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = src;
            builder.Pooling = true;
            builder.FailIfMissing = true;
            builder.DateTimeFormat = dateTimeFormat;
            builder.DateTimeKind = dateTimeKind;
            builder.JournalMode = journalMode;
            connection = new SQLiteConnection(builder.ToString());
        }

        /// <summary>
        /// Takes the given connection as is. Its lifetime becomes tied to this helper, because
        /// Dispose disposes it.
        /// </summary>
        public SqliteHelper(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Used while the instance does not exist yet, from OpenAndSetPassword.
        /// </summary>
        private static void Open(SQLiteConnection connection)
        {
            lock (SyncRoot)
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
            }
        }

        /// <summary>
        /// Opens only when not already open, under the process-wide SyncRoot. Every Get* helper
        /// calls it, so callers do not have to open the connection first.
        /// </summary>
        public void Open()
        {
            lock (SyncRoot)
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
            }
        }

        /// <summary>
        /// Under SyncRoot, disposes every cached table and command entry, clears both dictionaries,
        /// and closes the connection, logging any error on close. The connection object itself is
        /// kept, so later queries rebuild their cache entries and reopen it.
        /// </summary>
        public void DisConnect()
        {
            lock (SyncRoot)
            {
                var currentTables = tables;
                if (currentTables != null)
                {
                    foreach (var pair in currentTables)
                    {
                        pair.Value.Dispose();
                    }
                    currentTables.Clear();
                }

                var currentAdapters = dataAdapters;
                if (currentAdapters != null)
                {
                    foreach (var pair in currentAdapters)
                    {
                        pair.Value.Dispose();
                    }
                    currentAdapters.Clear();
                }

                var conn = connection;
                if (conn != null)
                    try
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine(ex.Message, LogerLevel.Error);
                    }
            }
        }

        /// <summary>
        /// The cache lookup shared by GetDataAdapter, GetAdapter and GetCommand: reuse the entry
        /// for this SQL text with new parameters, or create and store one, then make sure the
        /// connection is open. The dictionary is not synchronized on its own, so callers hold the
        /// instance lock.
        /// </summary>
        private CommandDataAdapter GetDataAdapter(string commandText, params SQLiteParameter[] p)
        {
            CommandDataAdapter cda;
            if (dataAdapters.TryGetValue(commandText, out cda))
            {
                cda.UpdateParameters(p);
            }
            else
            {
                cda = new CommandDataAdapter(connection, commandText, p);
                dataAdapters.Add(commandText, cda);
            }
            Open();
            return cda;
        }

        private SQLiteDataAdapter GetAdapter(string commandText, params SQLiteParameter[] p)
        {
            CommandDataAdapter cda;
            if (dataAdapters.TryGetValue(commandText, out cda))
            {
                cda.UpdateParameters(p);
            }
            else
            {
                cda = new CommandDataAdapter(connection, commandText, p);
                dataAdapters.Add(commandText, cda);
            }
            Open();
            return cda.DataAdapter;
        }

        private SQLiteCommand GetCommand(string commandText, params SQLiteParameter[] p)
        {
            CommandDataAdapter cda;
            if (dataAdapters.TryGetValue(commandText, out cda))
            {
                cda.UpdateParameters(p);
            }
            else
            {
                cda = new CommandDataAdapter(connection, commandText, p);
                dataAdapters.Add(commandText, cda);
            }
            Open();
            return cda.Command;
        }

        /// <summary>
        /// Holds the instance lock across the cache lookup and the fill, so two threads never fill
        /// through the same cached command at once.
        /// </summary>
        public DataTable ExecuteDataTable(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                return GetDataAdapter(cmdText, p).FillTable();
            }
        }

        /// <summary>
        /// Passes a null parameter array, so a cached command for this text keeps its last
        /// parameters.
        /// </summary>
        public DataTable ExecuteDataTable(string cmdText)
        {
            return ExecuteDataTable(cmdText, null);
        }

        /// <summary>
        /// Maps each row of the result to a T through DataSerializer. The table is disposed after
        /// mapping, so the returned list must not depend on it.
        /// </summary>
        public List<T> ExecuteDataList<T>(string cmdText, params SQLiteParameter[] p)
        {
            using (DataTable table = ExecuteDataTable(cmdText, p))
            {
                if (table != null)
                {
                    DataSerializer ser = new DataSerializer(typeof(T), table);
                    return ser.Deserialize<T>();
                }

            }
            return null;
        }

        public List<T> ExecuteDataList<T>(string cmdText)
        {
            return ExecuteDataList<T>(cmdText, null);
        }

        /// <summary>
        /// Maps the whole result and returns only the first item, or default(T) when there are no
        /// rows.
        /// </summary>
        public T ExecuteDataItem<T>(string cmdText, params SQLiteParameter[] p)
        {
            var list = ExecuteDataList<T>(cmdText, p);
            if (list != null && list.Count > 0)
                return list[0];

            return default(T);
        }

        public T ExecuteDataItem<T>(string cmdText)
        {
            return ExecuteDataItem<T>(cmdText, null);
        }

        public List<T> ExecuteList<T>(string cmdText, params SQLiteParameter[] p)
        {
            var list = new List<T>();


            using (DataTable table = ExecuteDataTable(cmdText, p))
            {
                if (table != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        // A direct cast of the first column. T must match the .NET type the
                        // provider returns for that column, and a DBNull value only casts when T
                        // is object.
                        list.Add((T)row[0]);
                    }
                }
            }


            return list;
        }

        /// <summary>
        /// Reads the first column of each row through a data reader. DBNull becomes null, so the
        /// list has one entry per row.
        /// </summary>
        public List<object> ExecuteValueList(string cmdText, params SQLiteParameter[] p)
        {
            var list = new List<object>();

            using (SQLiteDataReader sdr = ExecuteReader(cmdText, p))
            {
                while (sdr.Read())
                {
                    object value = null;
                    if (!sdr.IsDBNull(0)) value = sdr.GetValue(0);
                    list.Add(value);
                }
            }

            return list;
        }

        public List<string> ExecuteStringList(string cmdText, params SQLiteParameter[] p)
        {
            var list = new List<string>();

            using (SQLiteDataReader sdr = ExecuteReader(cmdText, p))
            {
                while (sdr.Read())
                {
                    string value = null;
                    // DBNull becomes null rather than an empty string; other values go through
                    // Convert.ToString.
                    if (!sdr.IsDBNull(0)) value = Convert.ToString(sdr.GetValue(0));
                    list.Add(value);
                }
            }

            return list;
        }

        public List<int> ExecuteIntList(string cmdText, params SQLiteParameter[] p)
        {
            var list = new List<int>();

            using (SQLiteDataReader sdr = ExecuteReader(cmdText, p))
            {
                while (sdr.Read())
                {
                    int value = 0;
                    // DBNull becomes 0, and Convert.ToInt32 throws OverflowException for values
                    // outside the int range.
                    if (!sdr.IsDBNull(0)) value = Convert.ToInt32(sdr.GetValue(0));
                    list.Add(value);
                }
            }

            return list;
        }



        /// <summary>
        /// Text that starts with "select", ignoring case, is used as the source query. Anything
        /// else is taken as a table name and wrapped as "select * from name limit 0", which returns
        /// the schema and no rows. The insert, update and delete commands are then generated from
        /// that query.
        /// </summary>
        SQLiteDataAdapter AddTableAdapter(string tableName)
        {
            string sql = tableName;
            if (!sql.StartsWith("select", StringComparison.OrdinalIgnoreCase))
                sql = string.Format("select * from {0} limit 0", tableName);

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(new SQLiteCommand(sql, connection));
            SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter);
            // OverwriteChanges drops the original-value checks from the WHERE clauses, and
            // SetAllValues false means updates only set changed columns.
            builder.ConflictOption = ConflictOption.OverwriteChanges;
            builder.SetAllValues = false;

            adapter.InsertCommand = builder.GetInsertCommand(true);
            // If generating the delete or update commands fails, for example for a source without
            // key columns, the error is logged and the adapter is returned with only its insert
            // command.
            try
            {
                adapter.DeleteCommand = builder.GetDeleteCommand(true);
                adapter.UpdateCommand = builder.GetUpdateCommand(true);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Build Command Error: " + ex.Message, LogerLevel.Error);
            }
            return adapter;
        }

        /// <summary>
        /// Returns the adapter cached by GetSerializer when there is one. Otherwise it builds a new
        /// adapter on every call and does not store it.
        /// </summary>
        private SQLiteDataAdapter CheckAddTableAdapter(string tableName, Type objType)
        {
            DataTableSerializer ser;
            return tables.TryGetValue(tableName, out ser) ? ser.dataAdapter : AddTableAdapter(tableName);
        }

        /// <summary>
        /// On a cache hit, the rows of the cached table are cleared so that only its schema is
        /// kept. On a miss, the adapter is built, its select query is filled into a new table, and
        /// a serializer bound to that table is stored under the name.
        /// </summary>
        internal DataTableSerializer GetSerializer(string tableName, Type objType)
        {
            DataTableSerializer ser;
            if (tables.TryGetValue(tableName, out ser))
            {
                ser.table.Clear();
            }
            else
            {
                ser = new DataTableSerializer();
                ser.dataAdapter = AddTableAdapter(tableName);
                ser.table = new DataTable();
                ser.dataAdapter.Fill(ser.table);
                ser.serializer = new DataSerializer(objType, ser.table);
                tables.Add(tableName, ser);
            }
            return ser;
        }

        /// <summary>
        /// Applies each row by its RowState: added rows are inserted, modified rows updated and
        /// deleted rows deleted. It returns the number of rows affected. Any exception is logged
        /// and gives 0, so 0 means either nothing was written or the update failed.
        /// </summary>
        public int UpdateDataTable(string tableName, DataTable table)
        {
            SQLiteDataAdapter adapter = CheckAddTableAdapter(tableName, null);
            Open();
            try
            {
                return adapter.Update(table);
            }
            catch (Exception ex)
            {
                Loger.Write("UpdateTableByDataItem error: ", ex);
                return 0;
            }
        }

        public int UpdateDataTable(string tableName, DataRow[] rows)
        {
            SQLiteDataAdapter adapter = CheckAddTableAdapter(tableName, null);
            Open();
            try
            {
                return adapter.Update(rows);
            }
            catch (Exception ex)
            {
                Loger.Write("UpdateTableByDataItem error:", ex);
                return 0;
            }
        }

        public int UpdateDataTable(string tableName, DataRow row)
        {
            return this.UpdateDataTable(tableName, new DataRow[] { row });
        }

        /// <summary>
        /// Calls GetSerializer first, which caches the table's adapter. The UpdateDataTable call
        /// that follows then finds that adapter in tables instead of building a new one.
        /// </summary>
        public int UpdateDataList<T>(string tableName, IList<T> dataList)
        {
            using (DataTable table = this.GetSerializer(tableName, typeof(T)).serializer.Serialize<T>(dataList))
            {
                return this.UpdateDataTable(tableName, table);
            }
        }

        /// <summary>
        /// Runs the cached command for this text under the instance lock and returns the count of
        /// affected rows.
        /// </summary>
        public int ExecuteNonQuery(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                return GetCommand(cmdText, p).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs every text in one transaction and binds the same parameter array to each. Returns
        /// the sum of affected rows: for example, three statements affecting 2, 0 and 5 rows return
        /// 7. Any failure rolls everything back and returns -1.
        /// </summary>
        public int ExecuteNonQuery(string[] cmdTexts, params SQLiteParameter[] p)
        {
            lock (this)
            {
                int rowCount = 0;
                this.Open();
                SQLiteTransaction transaction = this.connection.BeginTransaction();
                try
                {
                    foreach (string cmdText in cmdTexts)
                    {
                        SQLiteCommand command = this.GetCommand(cmdText, p);
                        command.Transaction = transaction;
                        rowCount += command.ExecuteNonQuery();
                        // Unbinds the cached command so that later non-transactional use does not
                        // carry a reference to this transaction.
                        command.Transaction = null;
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                    transaction.Rollback();
                    rowCount = -1;
                }
                finally
                {
                    transaction.Dispose();
                }
                return rowCount;
            }
        }

        public System.Data.DataTable ExecuteQuery(string sql)
        {
            return ExecuteDataTable(sql, null);
        }

        /// <summary>
        /// last_insert_rowid() is per connection, so this reports the last insert made through this
        /// helper's connection.
        /// </summary>
        public long GetLastInsertRowId()
        {
            return ExecuteInt64Scalar("select last_insert_rowid() as newid");
        }

        public int ExecuteNonQuery(string cmdText)
        {
            return ExecuteNonQuery(cmdText, null);
        }

        /// <summary>
        /// The lock covers only getting the command and starting the reader. The returned reader
        /// stays open on the connection until the caller disposes it.
        /// </summary>
        public SQLiteDataReader ExecuteReader(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                SQLiteCommand cmd = GetCommand(cmdText, p);
                return cmd.ExecuteReader(CommandBehavior.Default);
            }
        }

        public object ExecuteScalar(string cmdText, params SQLiteParameter[] p)
        {
            lock (this)
            {
                object val = GetCommand(cmdText, p).ExecuteScalar();
                // Maps DBNull to null. A query with no rows also gives null here.
                return val is DBNull ? null : val;
            }
        }

        public object ExecuteScalar(string cmdText)
        {
            return ExecuteScalar(cmdText, null);
        }

        public int ExecuteIntScalar(string cmdText, params SQLiteParameter[] p)
        {
            object val = ExecuteScalar(cmdText, p);
            // A null result becomes 0, because Convert.ToInt32 of a null object returns 0.
            return val is DBNull ? 0 : Convert.ToInt32(val);
        }

        public long ExecuteInt64Scalar(string cmdText)
        {
            object val = ExecuteScalar(cmdText, null);
            return val is DBNull ? 0 : Convert.ToInt64(val);
        }

        public string ExecuteStringScalar(string cmdText)
        {
            return ExecuteStringScalar(cmdText, null);
        }

        public string ExecuteStringScalar(string cmdText, params SQLiteParameter[] p)
        {
            object val = ExecuteScalar(cmdText, p);
            // A null result becomes string.Empty, because Convert.ToString of a null object
            // returns the empty string.
            return val is DBNull ? string.Empty : Convert.ToString(val);
        }

        public bool DataBaseExists
        {
            get
            {
                try
                {
                    // Reads the data source path back from the connection string. Any parsing or
                    // file-system error gives false.
                    return File.Exists(new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource);
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool TableExists(string tableName)
        {
            // Compares the table name through a parameter against the sqlite_master catalog, with
            // an exact match on the name.
            return ExecuteIntScalar("SELECT COUNT(*) FROM sqlite_master where type='table' and name=@name", new SQLiteParameter("@name", tableName)) > 0;
        }

        public bool ExecuteTransaction(string[] cmdArray)
        {
            return ExecuteTransaction(cmdArray, null);
        }

        /// <summary>
        /// ps is read in parallel with cmdArray, so ps[i] goes to cmdArray[i] and a null entry
        /// keeps that command's previous parameters. A ps shorter than cmdArray throws inside the
        /// try and is handled like any failure: rollback and false.
        /// </summary>
        public bool ExecuteTransaction(string[] cmdArray, SQLiteParameter[][] ps)
        {
            if (cmdArray == null)
                return false;

            lock (this)
            {
                Open();
                SQLiteTransaction transaction = connection.BeginTransaction();
                try
                {
                    for (int i = 0; i < cmdArray.Length; i++)
                    {
                        SQLiteCommand cmd;
                        if (ps == null)
                            cmd = GetCommand(cmdArray[i]);
                        else
                            cmd = GetCommand(cmdArray[i], ps[i]);
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    return true;
                }
                catch
                {
                    transaction.Rollback();
                    return false;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// 调用后playeruse将被锁定读取，外部程序最后必须调用txn.Commit()
        /// </summary>
        /// <param name="cmdArray"></param>
        /// <param name="ps"></param>
        /// <returns></returns>
        public SQLiteTransaction Execute(string[] cmdArray, SQLiteParameter[][] ps)
        {
            // The same run as ExecuteTransaction, except that on success the transaction is
            // returned without being committed or disposed, so ending it passes to the caller. On
            // failure it is rolled back and disposed, and the exception is rethrown. A null array
            // gives null with no transaction started.
            if (cmdArray == null)
                return null;

            lock (this)
            {
                Open();
                SQLiteTransaction transaction = connection.BeginTransaction();
                try
                {
                    for (int i = 0; i < cmdArray.Length; i++)
                    {
                        SQLiteCommand cmd;
                        if (ps == null)
                            cmd = GetCommand(cmdArray[i]);
                        else
                            cmd = GetCommand(cmdArray[i], ps[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    throw;
                }
                return transaction;
            }
        }

        /// <summary>
        /// Reports the exists field set during construction, not the current state of the disk;
        /// DataBaseExists checks the disk instead.
        /// </summary>
        public bool Exists
        {
            get
            {
                return exists;
            }
        }

        public SQLiteConnection Connection
        {
            get
            {
                return connection;
            }
        }
    }
}
