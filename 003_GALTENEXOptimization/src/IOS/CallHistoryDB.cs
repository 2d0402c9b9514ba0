using System;
using System.Data.SQLite;
using System.IO;
using GALTENEX.Common.Data;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// The call history database of a backup (CallHistory.storedata from iOS 8 on,
    /// call_history.db before): changes are made on a working copy that EndWrite puts in place
    /// and records in the backup's manifest.
    /// </summary>
    internal class CallHistoryDB : IDisposable
    {
        // sha1 of "HomeDomain-Library/CallHistoryDB/CallHistory.storedata" and of
        // "WirelessDomain-Library/CallHistory/call_history.db"
        private const string StoreDataName = "5a4935c78a5255723f707230a451d79c540d2741";
        private const string CallHistoryName = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";

        private string backupPath;
        private string dbName;
        private string dbPath;
        private string dbCopyPath;
        private byte[] dbHash;
        private string deleteSql;
        private string clearSql;

        public CallHistoryDB(SmartDevice device, string backupPath)
        {
            this.backupPath = backupPath;
            if (device.OSVersion.Major >= 8)
            {
                this.dbName = StoreDataName;
                this.deleteSql = "DELETE FROM ZCALLRECORD WHERE Z_PK = @id";
                this.clearSql = "DELETE FROM ZCALLRECORD";
            }
            else
            {
                this.dbName = CallHistoryName;
                this.deleteSql = "DELETE FROM call WHERE ROWID = @id";
                this.clearSql = "DELETE FROM call";
            }
            this.dbPath = device.OSVersion.Major >= 10
                ? Path.Combine(Path.Combine(backupPath, this.dbName.Substring(0, 2)), this.dbName)
                : Path.Combine(backupPath, this.dbName);
            this.dbCopyPath = this.dbPath + "_copy";
        }

        public bool BeginWrite()
        {
            if (!File.Exists(this.dbPath))
            {
                return false;
            }
            try
            {
                this.dbHash = BackupFilesManger.GetBackupFileHash(this.dbPath);
                File.Copy(this.dbPath, this.dbCopyPath, true);
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, false, "Copy CallHistory File");
                return false;
            }
        }

        public bool DeleteCallHistory(int id)
        {
            return this.Execute(this.deleteSql, new SQLiteParameter("@id", id));
        }

        public bool ClearCallHistory()
        {
            return this.Execute(this.clearSql);
        }

        public void EndWrite(bool needOverwriteSrc)
        {
            if (!File.Exists(this.dbCopyPath))
            {
                return;
            }
            try
            {
                if (needOverwriteSrc)
                {
                    File.Copy(this.dbCopyPath, this.dbPath, true);
                    if (!BackupFilesManger.ModifyBackupManifest(this.backupPath, this.dbName, this.dbPath, this.dbHash))
                    {
                        Loger.WriteLine("CallHistory ModifyBackupManifest failed", LogerLevel.Error);
                    }
                }
                File.Delete(this.dbCopyPath);
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, false, "Copy CallHistory File To Src");
            }
        }

        public void Dispose()
        {
            if (File.Exists(this.dbCopyPath))
            {
                File.Delete(this.dbCopyPath);
            }
        }

        private bool Execute(string sql, params SQLiteParameter[] parameters)
        {
            try
            {
                using (SqliteHelper helper = new SqliteHelper(this.dbCopyPath))
                {
                    helper.ExecuteNonQuery(sql, parameters);
                    helper.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, false, "CallHistory " + sql);
                return false;
            }
        }
    }
}
