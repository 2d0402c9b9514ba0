using System;
using System.Data.SQLite;
using System.IO;
using GALTENEX.Common.Data;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// The call history database of a backup (iOS 8 and later: CallHistory.storedata, table ZCALLRECORD;
    /// before: call_history.db, table call). Changes go to a copy that EndWrite puts back.
    /// </summary>
    class CallHistoryDB : IDisposable
    {
        private const string StoreDataHash = "5a4935c78a5255723f707230a451d79c540d2741";
        private const string CallHistoryHash = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";

        private string backupPath;
        private string fileHash;
        private string dbPath;
        private string workPath;
        private byte[] dbHash;
        private bool storeData;

        public CallHistoryDB(SmartDevice device, string backupPath)
        {
            this.backupPath = backupPath;
            storeData = device.OSVersion.Major >= 8;
            fileHash = storeData ? StoreDataHash : CallHistoryHash;

            dbPath = BackupFilesManger.GetBackupFilePath(backupPath, fileHash);
            workPath = dbPath + "_clear";
        }

        public bool BeginWrite()
        {
            if (!File.Exists(dbPath))
            {
                Loger.WriteLine("CallHistoryDB: no database " + dbPath, LogerLevel.Error);
                return false;
            }

            try
            {
                dbHash = BackupFilesManger.GetBackupFileHash(dbPath);
                File.Copy(dbPath, workPath, true);
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, false, "CallHistoryDB BeginWrite");
                return false;
            }
        }

        public bool DeleteCallHistory(int id)
        {
            string sql = storeData ? "DELETE FROM ZCALLRECORD WHERE Z_PK = @id" : "DELETE FROM call WHERE ROWID = @id";
            return Execute(sql, new SQLiteParameter("@id", id));
        }

        public bool Clear()
        {
            return Execute(storeData ? "DELETE FROM ZCALLRECORD" : "DELETE FROM call");
        }

        private bool Execute(string sql, params SQLiteParameter[] parameters)
        {
            try
            {
                using (SqliteHelper helper = new SqliteHelper(workPath))
                {
                    helper.ExecuteNonQuery(sql, parameters);
                    helper.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, false, "CallHistoryDB " + sql);
                return false;
            }
        }

        /// <summary>
        /// Puts the changed copy in the place of the database (and its record in the backup manifest)
        /// when needOverwriteSrc, then deletes the copy.
        /// </summary>
        public bool EndWrite(bool needOverwriteSrc)
        {
            if (!File.Exists(workPath)) return false;

            bool result = true;
            try
            {
                if (needOverwriteSrc)
                {
                    File.Copy(workPath, dbPath, true);
                    result = BackupFilesManger.ModifyBackupManifest(backupPath, fileHash, dbPath, dbHash);
                    if (!result)
                    {
                        Loger.WriteLine("CallHistoryDB ModifyBackupManifest failed", LogerLevel.Error);
                    }
                }
                File.Delete(workPath);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, false, "CallHistoryDB EndWrite");
                result = false;
            }
            return result;
        }

        public void Dispose()
        {
            try
            {
                if (File.Exists(workPath)) File.Delete(workPath);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, false, "CallHistoryDB Dispose");
            }
        }
    }
}
