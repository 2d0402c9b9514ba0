/*
 * Static helpers that run SQL through SqliteHelper and read single values. The Get*Value methods
 * share GetSingleObject. It reads a named column from a one-row DataTable when parameters are
 * given, and a string scalar otherwise. Depending on allowNull, it turns a missing value into null
 * or an ArgumentException. Each wrapper then maps null to 0 or an empty string.
 */
using System;
using System.Data.SQLite;
using System.Data;
using GALTENEX.Common.Data;

namespace GALTENEX.Optimization.IOS
{
    public class SqliteMethods
    {
        public static void ExcuteSql(SqliteHelper dataHelper, string sql, SQLiteParameter[] sqlParams, bool allowZero)
        {
            int rowCount = 0;
            if (sqlParams != null)
            {
                rowCount = dataHelper.ExecuteNonQuery(sql, sqlParams);
            }
            else
            {
                rowCount = dataHelper.ExecuteNonQuery(sql);
            }
            // Zero affected rows is only logged, never thrown. allowZero suppresses the log for
            // statements where matching no rows is expected.
            if(rowCount==0 && !allowZero)
                Loger.WriteLine("no Row Excute " + sql, LogerLevel.Error);
        }
        public static int GetIntValue(SqliteHelper dataHelper, string sql, SQLiteParameter[] sqlParams, string param, bool allowNull)
        {
            // Unlike the long and string versions, this one turns any exception into 0, including
            // a non-unique result, a missing value with allowNull false, or a failed conversion.
            try
            {
                object value = GetSingleObject(dataHelper, sql, sqlParams, param, allowNull);
                if (value != null)
                    return Convert.ToInt32(value);
                else
                    return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static long GetLongValue(SqliteHelper dataHelper, string sql, SQLiteParameter[] sqlParams, string param, bool allowNull)
        {
            object value = GetSingleObject(dataHelper, sql, sqlParams, param, allowNull);
            if (value != null)
                return Convert.ToInt64(value);
            else
                return 0;
        }
        public static string GetStringValue(SqliteHelper dataHelper, string sql, SQLiteParameter[] sqlParams, string param, bool allowNull)
        {
            object value = GetSingleObject(dataHelper, sql, sqlParams, param, allowNull);
            if (value == null) return string.Empty;
            return value.ToString();
        }
        private static object GetSingleObject(SqliteHelper dataHelper, string sql, SQLiteParameter[] sqlParams, string param, bool allowNull)
        {
            if (sqlParams != null)
            {
                DataTable tb = dataHelper.ExecuteDataTable(sql, sqlParams);
                if (tb != null && tb.Rows.Count > 0)
                {
                    // More than one row throws even when allowNull is true. Zero rows falls
                    // through to the allowNull check.
                    if (tb.Rows.Count != 1)
                    {
                        throw new ArgumentException("获取的值不唯一！：" + sql);
                    }
                    // A DBNull value counts as missing. The param column name is used only in this
                    // parameterised branch.
                    if (!(tb.Rows[0][param] is DBNull))
                        return tb.Rows[0][param];
                }
            }
            else
            {
                // Without parameters the column name is ignored. A null or empty string counts as
                // missing.
                string value = dataHelper.ExecuteStringScalar(sql);
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            // When allowNull is false, a missing value throws, and the message names the column
            // and the SQL.
            if (!allowNull)
                throw new ArgumentException("获取失败：" + param + "-" + sql);
            return null;
        }
    }
}
