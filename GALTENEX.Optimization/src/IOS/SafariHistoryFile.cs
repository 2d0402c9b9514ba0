using System;
using System.Data.SQLite;
using System.IO;
using GALTENEX.Common.Data;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Safari's history in a backup (History.db of AppDomain-com.apple.mobilesafari, iOS 8 on):
    /// changes are made on a working copy that EndWrite puts in place and records in the
    /// backup's manifest.
    /// </summary>
    internal class SafariHistoryFile
    {
        // sha1 of "AppDomain-com.apple.mobilesafari-Library/Safari/History.db"
        private const string HistoryDBName = "e74113c185fd8297e140cfcf9c99436c5cc06b57";

        private string backupPath;
        private string dbPath;
        private string dbCopyPath;
        private byte[] dbHash;

        public SafariHistoryFile(SmartDevice device)
        {
            this.backupPath = Path.Combine(device.BackupDir, device.UUID);
            this.dbPath = BackupFilesManger.GetBackupFilePath(this.backupPath, HistoryDBName);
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
                Loger.WriteLine(e, false, "Copy Safari History File");
                return false;
            }
        }

        /// <summary>
        /// Deletes a page and its visits.
        /// </summary>
        public bool Delete(string url)
        {
            SQLiteParameter par = new SQLiteParameter("@url", url);
            return this.Execute("DELETE FROM history_visits WHERE history_item IN (SELECT id FROM history_items WHERE url = @url)", par)
                && this.Execute("DELETE FROM history_items WHERE url = @url", par);
        }

        public bool Clear()
        {
            return this.Execute("DELETE FROM history_visits") && this.Execute("DELETE FROM history_items");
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
                    if (!BackupFilesManger.ModifyBackupManifest(this.backupPath, HistoryDBName, this.dbPath, this.dbHash))
                    {
                        Loger.WriteLine("Safari History ModifyBackupManifest failed", LogerLevel.Error);
                    }
                }
                File.Delete(this.dbCopyPath);
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, false, "Copy Safari History File To Src");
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
                Loger.WriteLine(e, false, "Safari History " + sql);
                return false;
            }
        }
    }
}
