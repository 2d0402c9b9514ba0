using System;
using System.Data.SQLite;
using GALTENEX.Common.Data;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Deletion of synced notes of the old notes database (notes.sqlite): the notes are
    /// flagged deleted (ZDELETEDFLAG), which the notes' account sync takes as deleted on
    /// the server too.
    /// </summary>
    internal class NoteiCloud
    {
        private const string FlagDeleted = "UPDATE ZNOTE SET ZDELETEDFLAG = 1 WHERE Z_PK = @id";

        public NoteiCloud(SmartDevice device, bool useOldSql)
        {
        }

        public bool CreateDelNoteiCloudCmd(string dbpath, int[] ids)
        {
            using (SqliteHelper helper = new SqliteHelper(dbpath))
            {
                try
                {
                    foreach (int id in ids)
                    {
                        helper.ExecuteNonQuery(FlagDeleted, new SQLiteParameter("@id", id));
                    }
                    helper.Close();
                    return true;
                }
                catch (Exception e)
                {
                    helper.Close();
                    Loger.WriteLine("CreateDelNoteiCloudCmd failed: " + e.Message, LogerLevel.Error);
                    return false;
                }
            }
        }
    }
}
