/*
 * Wraps common System.Data.SQLite operations so that none of them throws: each catches exceptions,
 * logs the message through Loger, and returns false, 0, an empty string or null. Methods that take
 * an SQLiteConnection leave opening and closing to the caller, who gets a connection from an
 * OpenSQLite overload and releases it with CloseSQLite. The path-based ExsitRecodeinTable
 * overloads and SetSQLiteVacuum open their own connection and close it again. Existence checks
 * read the first column of the first row as a count and treat a positive value as found.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.IO;

namespace GALTENEX.Optimization.IOS
{
    public static class SQLiteHelper
    {
        /// <summary>
        /// Returns true for any path; the file is not opened or inspected.
        /// </summary>
        public static bool IsSqliteFile(string dbpath)
        {
            return true;
        }

        #region SQLiteConnection Helper
        /// <summary>
        /// select count(?) from table1 where ? limit 1; 
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sqltext"></param>
        /// <param name="sqlparmers"></param>
        /// <returns></returns>
        public static bool ExsitRecodeinTable(SQLiteConnection conn, string sqltext, SQLiteParameter[] sqlparmers)
        {
            bool ret = false;
            try
            {
                // The using block disposes the command even when ExecuteReader throws; the
                // connection itself is left to the caller.
                using (SQLiteCommand cmd = new SQLiteCommand(sqltext, conn))
                {
                    // A null array means the statement has no parameters.
                    if (sqlparmers != null)
                        cmd.Parameters.AddRange(sqlparmers);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // The loop body always breaks, so it acts as an if on the first row.
                        while (reader.Read() == true)
                        {
                            if (reader.IsDBNull(0))
                            {
                                ret = false;
                                break;
                            }
                            else if (reader.GetInt32(0) <= 0)
                            {
                                ret = false;
                                break;
                            }
                            else
                            {
                                ret = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Same test without parameters; the connection stays open for the caller.
        /// </summary>
        public static bool ExsitRecodeinTable(SQLiteConnection conn, string sqltext)
        {
            bool ret = false;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sqltext, conn))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read() == true)
                        {
                            if (reader.IsDBNull(0))
                            {
                                ret = false;
                                break;
                            }
                            else if (reader.GetInt32(0) <= 0)
                            {
                                ret = false;
                                break;
                            }
                            else
                            {
                                ret = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        public static bool ExsitRecodeinTable(string dbpath, string sqltext, SQLiteParameter[] sqlparmers)
        {
            bool ret = false;
            SQLiteConnection conn = null;
            try
            {
                // Returns false without a connection when the file does not exist, so the query is
                // skipped and false is returned.
                ret = OpenSQLite(dbpath, out conn);
                if (ret == true)
                {
                    // Reset so that only the query's first row can make the result true.
                    ret = false;
                    using (SQLiteCommand cmd = new SQLiteCommand(sqltext, conn))
                    {
                        if (sqlparmers != null)
                            cmd.Parameters.AddRange(sqlparmers);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read() == true)
                            {
                                if (reader.IsDBNull(0))
                                {
                                    ret = false;
                                    break;
                                }
                                else if (reader.GetInt32(0) <= 0)
                                {
                                    ret = false;
                                    break;
                                }
                                else
                                {
                                    ret = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + ex.Message, LogerLevel.Error);
                ret = false;
            }
            finally
            {
                // Runs on success and after a caught exception alike, so the connection opened
                // here is closed on every path.
                if (conn != null)
                    CloseSQLite(conn);
            }
            return ret;
        }

        /// <summary>
        /// Parameterless form of the path-based check, with the same open, test and close sequence.
        /// </summary>
        public static bool ExsitRecodeinTable(string dbpath, string sqltext)
        {
            bool ret = false;
            SQLiteConnection conn = null;
            try
            {
                ret = OpenSQLite(dbpath, out conn);
                if (ret == true)
                {
                    ret = false;
                    using (SQLiteCommand cmd = new SQLiteCommand(sqltext, conn))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read() == true)
                            {
                                if (reader.IsDBNull(0))
                                {
                                    ret = false;
                                    break;
                                }
                                else if (reader.GetInt32(0) <= 0)
                                {
                                    ret = false;
                                    break;
                                }
                                else
                                {
                                    ret = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ExsitRecodeinTable failed: " + ex.Message, LogerLevel.Error);
                ret = false;
            }
            finally
            {
                if (conn != null)
                    CloseSQLite(conn);
            }
            return ret;
        }

        /// <summary>
        /// Returns false when the file is missing, the open fails or VACUUM throws. VACUUM rebuilds
        /// the whole database file to reclaim unused pages, so it can take long on a large file.
        /// </summary>
        public static bool SetSQLiteVacuum(string dbpath)
        {
            bool ret = true;
            try
            {
                if (!File.Exists(dbpath))
                    return false;
                SQLiteConnection sqlconn;
                ret = OpenSQLite(dbpath, out sqlconn);
                if (ret == true)
                {
                    // The command is created on the just-opened connection and disposed before
                    // that connection is closed.
                    SQLiteCommand cmd = new SQLiteCommand(sqlconn);
                    cmd.CommandText = "vacuum";
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    CloseSQLite(sqlconn);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("SetSQLiteVacuum  failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        public static bool ExsitTable(SQLiteConnection conn, string tablename)
        {
            bool ret = false;
            try
            {

                // Counts rows in sqlite_master of type 'table' whose tbl_name equals the
                // parameter, so views and indexes are not counted. The '=' uses binary collation,
                // so the name must match its stored case exactly.
                using (SQLiteCommand cmd = new SQLiteCommand("select count(rootpage) from sqlite_master where type='table'  and tbl_name=@tablename", conn))
                {
                    // Passing the name as a parameter keeps it out of the SQL text.
                    cmd.Parameters.AddWithValue("@tablename", tablename);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read() == true)
                        {
                            if (reader.IsDBNull(0) == false && reader.GetInt32(0) > 0)
                            {
                                ret = true;
                                break;
                            }
                        }
                        reader.Close();
                    }
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExsitTable failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Runs any statement text, not only DELETE, and returns true whenever no exception occurs,
        /// even if no rows were affected.
        /// </summary>
        public static bool DeleteSQLite(String strsql, SQLiteConnection sqlconn)
        {
            bool ret = true;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sqlconn))
                {
                    cmd.CommandText = strsql;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DeleteSQLite failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns false without creating a connection when the file is missing. On an open failure
        /// the partly built connection is closed and sqlconn is set to null, so callers only need
        /// to check the return value.
        /// </summary>
        public static bool OpenSQLite(String dbpath, String password, out SQLiteConnection sqlconn)
        {
            bool ret = true;
            sqlconn = null;
            try
            {
                if (!File.Exists(dbpath))
                    return false;
                sqlconn = new SQLiteConnection(String.Format("Data Source={0};Password={1};Version=3;", dbpath, password));
                sqlconn.Open();
            }
            catch (Exception e)
            {
                Loger.WriteLine("OpenSQLite failed : " + e.Message, LogerLevel.Error);
                ret = false;
                if (sqlconn != null)
                    sqlconn.Close();
                sqlconn = null;
            }
            return ret;
        }

        /// <summary>
        /// Unlike the other overloads, this one returns the connection itself, or null when the
        /// file is missing or opening fails.
        /// </summary>
        public static SQLiteConnection OpenSQLite(string dbpath, bool bReadOnly)
        {
            SQLiteConnection sqlconn = null;
            try
            {
                if (!File.Exists(dbpath))
                    return sqlconn;

                string strConnect = string.Empty;
                // Pooling=false lets Close release the file instead of keeping it in a pool.
                // FailIfMissing=true makes Open throw, rather than create an empty database, if
                // the file disappears after the existence check. The read only flag opens the file
                // without write access.
                if (bReadOnly)
                    strConnect = String.Format("Data Source={0};Version=3;Pooling=false;FailIfMissing=true;read only=true;", dbpath);
                else
                    strConnect = String.Format("Data Source={0};Version=3;Pooling=false;FailIfMissing=true;", dbpath);
                sqlconn = new System.Data.SQLite.SQLiteConnection(strConnect);
                sqlconn.Open();
            }
            catch (Exception e)
            {
                Loger.WriteLine("OpenSQLite failed : " + e.Message, LogerLevel.Error);
                if (sqlconn != null)
                    sqlconn.Close();
                sqlconn = null;
            }
            return sqlconn;
        }

        /// <summary>
        /// Opens without FailIfMissing, so if the file vanishes between File.Exists and Open,
        /// SQLite creates an empty database at that path instead of failing.
        /// </summary>
        public static bool OpenSQLite(String dbpath, out SQLiteConnection sqlconn)
        {
            bool ret = true;
            sqlconn = null;
            try
            {
                if (!File.Exists(dbpath))
                    return false;
                sqlconn = new System.Data.SQLite.SQLiteConnection("Data Source=" + dbpath + ";Version=3;");
                sqlconn.Open();
            }
            catch (Exception e)
            {
                Loger.WriteLine("OpenSQLite failed : " + e.Message, LogerLevel.Error);
                ret = false;
                if (sqlconn != null)
                    sqlconn.Close();
                sqlconn = null;
            }
            return ret;
        }

        /// <summary>
        /// Returns the first non-null value of the first column, skipping rows where it is null. No
        /// rows, only nulls, or an error all give 0, which cannot be told apart from a stored 0.
        /// </summary>
        public static int ExceSQLiteInt(SQLiteConnection sqlconn, String strsql, SQLiteParameter[] sqlparmers)
        {
            int ret = 0;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sqlconn))
                {
                    if (sqlparmers != null)
                        cmd.Parameters.AddRange(sqlparmers);
                    cmd.CommandText = strsql;
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read() == true)
                        {
                            if (reader.IsDBNull(0) == false)
                            {
                                ret = reader.GetInt32(0);
                                break;
                            }
                        }
                        reader.Dispose();
                    }
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format("ExceSQLite {0} failed: {1}", strsql, e.Message), LogerLevel.Error);
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Same as ExceSQLiteInt for text; a non-text first column makes GetString throw, which is
        /// logged and gives an empty string.
        /// </summary>
        public static string ExceSQLiteStr(SQLiteConnection sqlconn, String strsql, SQLiteParameter[] sqlparmers)
        {
            string ret = String.Empty;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sqlconn))
                {
                    if (sqlparmers != null)
                        cmd.Parameters.AddRange(sqlparmers);
                    cmd.CommandText = strsql;
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read() == true)
                        {
                            if (reader.IsDBNull(0) == false)
                            {
                                ret = reader.GetString(0);
                                break;
                            }
                        }
                        reader.Dispose();
                    }
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format("ExceSQLite {0} failed: {1}", strsql, e.Message), LogerLevel.Error);
                ret = String.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Returns true whenever the statement runs without an exception, regardless of how many
        /// rows it changed.
        /// </summary>
        public static bool ExceSQLite(SQLiteConnection sqlconn, String strsql, SQLiteParameter[] sqlparmers)
        {
            bool ret = true;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sqlconn))
                {
                    if (sqlparmers != null)
                        cmd.Parameters.AddRange(sqlparmers);
                    cmd.CommandText = strsql;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(strsql + " ExceSQLite failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Parameterless form of ExceSQLite with the same result rules.
        /// </summary>
        public static bool ExceSQLite(SQLiteConnection sqlconn, String strsql)
        {
            bool ret = true;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sqlconn))
                {
                    cmd.CommandText = strsql;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch(Exception e)
            {
                Loger.WriteLine(strsql + " ExceSQLite failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }
        #endregion
        #region SQLite file oparation

        /// <summary>
        /// Setting the parameter to null changes only this method's copy of the reference; the
        /// caller's variable still points at the closed connection. Null input is ignored and
        /// returns true.
        /// </summary>
        public static bool CloseSQLite(SQLiteConnection sqlconn)
        {
            bool ret = true;
            try
            {
                if (sqlconn != null)
                {
                    sqlconn.Close();
                    sqlconn = null;
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("CloseSQLite  failed: " + e.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Reads the whole file into one array sized to its length, and returns null when the file
        /// is missing or any step throws. The stream is opened with the FileStream default of read
        /// and write access, so a read-only file, or one another process holds open for writing,
        /// makes it return null.
        /// </summary>
        public static byte[] GetSQLiteDB(string dbpath)
        {
            if (!File.Exists(dbpath))
                return null;
            try
            {
                FileStream fs = new FileStream(dbpath, FileMode.Open);
                byte[] buf = new byte[fs.Length];
                long totlaLength = fs.Length;
                // For a 1000-byte file, totlaLength starts at 1000 and one Read fills the array.
                // Position then reaches 1000 and totlaLength becomes 1000 - 1000 = 0, ending the
                // loop.
                while (fs.Position < fs.Length)
                {
                    if (totlaLength > Int32.MaxValue)
                    {
                        fs.Read(buf, 0, Int32.MaxValue);
                        totlaLength = Int32.MaxValue;
                    }
                    else
                    {
                        fs.Read(buf, 0, (int)totlaLength);
                    }
                    fs.Seek(fs.Position, SeekOrigin.Begin);
                    totlaLength = fs.Length - totlaLength;
                }
                fs.Close();
                return buf;
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetSQLiteDB failed: " + e.Message, LogerLevel.Error);
                return null;
            }
        }
        #endregion
    }
}
