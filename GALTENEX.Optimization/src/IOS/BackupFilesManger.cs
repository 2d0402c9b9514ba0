using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GALTENEX.Common.Data;
using GALTENEX.Serialization;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// The files of an iTunes backup folder (BackupDir/UDID): backup file names and digests, and the
    /// manifest (Manifest.db, iOS 10 and later) edits that go with changing or removing a file.
    /// </summary>
    public class BackupFilesManger
    {
        private const string SelectFiles = "select fileID, domain, relativePath, flags from Files";
        private const string DeleteFileByKey = "delete from Files where fileID = @key and flags = @flags";
        private SmartDevice device;

        public BackupFilesManger(SmartDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// SHA-1 of the file's content (the manifest's Digest); null when the file is missing.
        /// </summary>
        public static byte[] GetBackupFileHash(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return sha1.ComputeHash(stream);
            }
        }

        /// <summary>
        /// The backup file name of a device file: sha1("domain-relativePath") in lower-case hex.
        /// </summary>
        public static string GetBackupFileName(string domain, string relativePath)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return ByteArrayHelper.ToHexString(sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + relativePath)));
            }
        }

        /// <summary>
        /// After the backup file key changed from the content whose digest was srcHash to the content
        /// of filePath: writes the new digest into the key's manifest record.
        /// </summary>
        public static bool ModifyBackupManifest(string backupDir, string key, string filePath, byte[] srcHash)
        {
            string manifest = Path.Combine(backupDir, "Manifest.db");
            if (!File.Exists(manifest) || srcHash == null)
            {
                Loger.WriteLine("ModifyBackupManifest: no Manifest.db or digest in " + backupDir, LogerLevel.Error);
                return false;
            }
            return ManifestDBManger.ModifyNode(manifest, key, filePath, srcHash);
        }

        /// <summary>
        /// ModifyBackupManifest for a database file of the backup at dbPath (in its "xx/" folder from iOS 10).
        /// </summary>
        public static bool ModifyBackupControlManifest(string dbPath, string dbName, byte[] srcHash, int verMajor)
        {
            string backupDir = Path.GetDirectoryName(dbPath);
            if (verMajor >= 10)
            {
                backupDir = Path.GetDirectoryName(backupDir);
            }
            return ModifyBackupManifest(backupDir, dbName, dbPath, srcHash);
        }

        internal static string GetBackupFilePath(string backupDir, string key)
        {
            string path = Path.Combine(Path.Combine(backupDir, key.Substring(0, 2)), key);
            return File.Exists(path) ? path : Path.Combine(backupDir, key);
        }

        private static List<MBFileRecord> ReadRecords(string backupDir)
        {
            List<MBFileRecord> records = new List<MBFileRecord>();
            string manifest = Path.Combine(backupDir, "Manifest.db");
            if (!File.Exists(manifest))
            {
                return records;
            }
            using (SqliteHelper helper = new SqliteHelper(manifest))
            {
                DataTable table = helper.ExecuteDataTable(SelectFiles);
                foreach (DataRow row in table.Rows)
                {
                    MBFileRecord record = new MBFileRecord();
                    record.key = Convert.ToString(row["fileID"]);
                    record.Domain = Convert.ToString(row["domain"]);
                    record.Path = Convert.ToString(row["relativePath"]);
                    record.Fileytype = (MbdbFileType)Convert.ToInt32(row["flags"]);
                    records.Add(record);
                }
                helper.Close();
            }
            return records;
        }

        /// <summary>
        /// Whether relativePath is the device path item (a file or folder, with or without its leading
        /// folders, up to /var/mobile/) or lies under it.
        /// </summary>
        private static bool IsPathIn(string relativePath, string item)
        {
            string name = item.Replace('\\', '/').Trim('/');
            int home = ("/" + name).IndexOf("/var/mobile/");
            name = home >= 0 ? name.Substring(home + "var/mobile/".Length) : name;
            return name.Length > 0 && ("/" + relativePath + "/").Contains("/" + name + "/");
        }

        /// <summary>
        /// Removes the files and folders named by the device paths in delPaths from the backup.
        /// </summary>
        public static bool DelFilesInMbdb(string backupDir, string[] delPaths)
        {
            List<MBFileRecord> records = ReadRecords(backupDir).FindAll(r => Array.Exists(delPaths ?? new string[0], p => IsPathIn(r.Path, p)));
            return DelManifestBackupFiles(backupDir, records.ToArray());
        }

        /// <summary>
        /// Removes the files whose paths hold one of the signs (attachment identifiers) from the backup.
        /// </summary>
        public static bool DelFilesInMbdbBySign(string backupDir, string[] signs)
        {
            List<MBFileRecord> records = ReadRecords(backupDir).FindAll(r => Array.Exists(signs ?? new string[0], s => !string.IsNullOrEmpty(s) && r.Path.Contains(s)));
            return DelManifestBackupFiles(backupDir, records.ToArray());
        }

        /// <summary>
        /// The manifest records of the device files and folders in paths ("~/Library/..." or
        /// "/var/mobile/Library/...", a folder may end in "/") and of the files under those folders.
        /// </summary>
        public static List<MBFileRecord> GetDelPathInMbdb(string backupDir, string[] paths)
        {
            List<string> relativePaths = new List<string>();
            foreach (string path in paths ?? new string[0])
            {
                int index = string.IsNullOrEmpty(path) ? -1 : path.IndexOf("Library");
                if (index >= 0)
                {
                    relativePaths.Add(path.Substring(index));
                }
            }
            return ReadRecords(backupDir).FindAll(r => relativePaths.Exists(p => (r.Path + "/").StartsWith(p.TrimEnd('/') + "/", StringComparison.Ordinal)));
        }

        /// <summary>
        /// Deletes the records from the manifest and their files from the backup folder.
        /// </summary>
        public static bool DelManifestBackupFiles(string backupDir, MBFileRecord[] records)
        {
            if (records == null || records.Length == 0)
            {
                return true;
            }
            foreach (MBFileRecord record in records)
            {
                string path = GetBackupFilePath(backupDir, record.key);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            return ManifestDBManger.DeleteNode(Path.Combine(backupDir, "Manifest.db"), records);
        }

        /// <summary>
        /// Deletes the manifest records of the keys with the given type.
        /// </summary>
        public static bool DeleteBackupKey(string backupDir, string[] keys, MbdbFileType type)
        {
            string manifest = Path.Combine(backupDir, "Manifest.db");
            if (!File.Exists(manifest))
            {
                return false;
            }
            using (SqliteHelper helper = new SqliteHelper(manifest))
            {
                foreach (string key in keys)
                {
                    helper.ExecuteNonQuery(DeleteFileByKey, new SQLiteParameter("@key", key), new SQLiteParameter("@flags", (int)type));
                }
                helper.Close();
            }
            return true;
        }

        /// <summary>
        /// Before a restore: drops the manifest records of files the backup folder no longer holds.
        /// </summary>
        public static void ResetResotreMbdb(WipeType type, string backupDir, string udid)
        {
            string dir = Path.Combine(backupDir, udid);
            List<MBFileRecord> missing = ReadRecords(dir).FindAll(r => r.Fileytype == MbdbFileType.File && !File.Exists(GetBackupFilePath(dir, r.key)));
            if (missing.Count > 0)
            {
                Loger.WriteLine(type + " restore: " + missing.Count + " backup files missing, dropped from the manifest", LogerLevel.Warn);
                ManifestDBManger.DeleteNode(Path.Combine(dir, "Manifest.db"), missing.ToArray());
            }
        }

        /// <summary>
        /// Releases this program's connections to the backup's manifest before the restore reads it.
        /// </summary>
        public static void CloseMbdb(string backupDir, string udid)
        {
            SQLiteConnection.ClearAllPools();
        }

        /// <summary>
        /// Adds the app domains the reset-settings restore empties to the skeleton in saveDir/UDID.
        /// </summary>
        public bool CreateResetSettingNeedFiles(string saveDir, string[] domainNames)
        {
            string dir = Path.Combine(saveDir, device.UDID);
            if (!ManifestDBManger.CreateNewManifestDB(dir))
            {
                return false;
            }
            string manifest = Path.Combine(dir, "Manifest.db");
            bool result = true;
            foreach (string name in domainNames)
            {
                MBFileRecord record = new MBFileRecord();
                record.Domain = (name.StartsWith("group.") ? "AppDomainGroup-" : "AppDomain-") + name;
                record.Path = string.Empty;
                record.key = GetBackupFileName(record.Domain, record.Path);
                record.Fileytype = MbdbFileType.Folder;
                record.Mode = 0x41ed;
                record.TimeCreated = record.TimeModify = record.TimeAccess = DateTime.Now;
                result = ManifestDBManger.AddNode(manifest, record, null, false) && result;
            }
            return result;
        }

        /// <summary>
        /// Writes the backup's Info.plist (the device it belongs to).
        /// </summary>
        public bool CreateInfoPlist(string dir, bool bReset)
        {
            try
            {
                NSDictionary info = new NSDictionary();
                info.Add("Device Name", device.DeviceName);
                info.Add("Display Name", device.DeviceName);
                info.Add("Last Backup Date", DateTime.Now);
                info.Add("Product Version", device.OSVersion.ToString());
                info.Add("Target Identifier", device.UDID);
                info.Add("Target Type", "Device");
                info.Add("Unique Identifier", device.UDID.ToUpperInvariant());
                if (bReset)
                {
                    info.Add("Installed Applications", new NSArray());
                }
                byte[] xml;
                PListHelper.Plist2XML(PListHelper.ToPlist(info), out xml);
                File.WriteAllBytes(Path.Combine(dir, "Info.plist"), xml);
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateInfoPlist failed: " + ex.Message, LogerLevel.Error);
                return false;
            }
        }
    }
}
