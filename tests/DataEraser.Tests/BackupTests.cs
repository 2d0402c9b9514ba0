using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using GALTENEX.Optimization.IOS;
using GALTENEX.Optimization.IOS.COM;
using GALTENEX.Serialization;
using Xunit;

namespace DataEraser.Tests
{
    /// <summary>Tests that point DATAERASER_DEVICE at their own device run alone.</summary>
    [CollectionDefinition("Stand-in device", DisableParallelization = true)]
    public class StandInDeviceCollection
    {
    }

    /// <summary>The scrub of a backup database (EraserHelper) and BackupFilesManger on the stand-in's backup (issue 7).</summary>
    [Collection("Stand-in device")]
    public class BackupTests : IDisposable
    {
        private const string SmsKey = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        private readonly string device = SampleDevice.Make();
        private readonly string backupDir = Path.Combine(Path.GetTempPath(), "dataeraser-backup-" + Guid.NewGuid().ToString("N"));
        private readonly string previousDevice = Environment.GetEnvironmentVariable("DATAERASER_DEVICE");

        public BackupTests()
        {
            Environment.SetEnvironmentVariable("DATAERASER_DEVICE", device);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DATAERASER_DEVICE", previousDevice);
            Directory.Delete(device, true);
            if (Directory.Exists(backupDir))
            {
                Directory.Delete(backupDir, true);
            }
        }

        [Fact]
        public void EraserDelDataScrubsDeletedRowsAndUpdatesTheDigest()
        {
            string sms = Path.Combine(SampleDevice.Backup(backupDir), "3d", SmsKey);
            Assert.Contains("deleted message remnant", Encoding.UTF8.GetString(File.ReadAllBytes(sms)));

            MethodInfo erase = typeof(ITunesBackup).Assembly.GetType("GALTENEX.Optimization.IOS.COM.EraserHelper").GetMethod("EraserDelData");
            string work = Path.Combine(backupDir, "ws_se_tmp");
            Assert.True((bool)erase.Invoke(null, new object[] { new[] { sms }, work, 10 }));

            byte[] scrubbed = File.ReadAllBytes(sms);
            Assert.DoesNotContain("deleted message remnant", Encoding.UTF8.GetString(scrubbed));
            Assert.Contains("Are we still meeting at noon?", Encoding.UTF8.GetString(scrubbed));
            byte[] digest;
            using (SHA1 sha1 = SHA1.Create())
            {
                digest = sha1.ComputeHash(scrubbed);
            }
            Assert.Equal(digest, BackupFilesManger.GetBackupFileHash(sms));
            Assert.True(Contains(ManifestRecord(SmsKey), digest));
        }

        [Fact]
        public void EraserDelDataScrubsEveryListedDatabaseAndReportsAFailure()
        {
            string sms = Path.Combine(SampleDevice.Backup(backupDir), "3d", SmsKey);
            string text = Path.Combine(backupDir, "text");
            File.WriteAllText(text, "not a database");

            MethodInfo erase = typeof(ITunesBackup).Assembly.GetType("GALTENEX.Optimization.IOS.COM.EraserHelper").GetMethod("EraserDelData");
            string[] dbs = { Path.Combine(backupDir, "missing"), text, sms };
            Assert.False((bool)erase.Invoke(null, new object[] { dbs, Path.Combine(backupDir, "ws_se_tmp"), 10 }));
            Assert.DoesNotContain("deleted message remnant", Encoding.UTF8.GetString(File.ReadAllBytes(sms)));
            Assert.Equal("not a database", File.ReadAllText(text));
        }

        [Fact]
        public void TheNativeObjectsAreReleased()
        {
            new ITunesBackup().Release();
            new IEraserSqlitedb().Release();
        }

        [Fact]
        public void BackupFilesMangerNamesAndRemovesFiles()
        {
            Assert.Equal(SmsKey, BackupFilesManger.GetBackupFileName("HomeDomain", "Library/SMS/sms.db"));
            Assert.Equal(SmsKey.Substring(2, 4), ByteArrayHelper.ToHexString(ByteArrayHelper.FromHex(SmsKey), 1, 2, false));
            string backup = SampleDevice.Backup(backupDir);
            string attachment = "~/Library/SMS/Attachments/4a/10/5D2F6C1E-7A1B-4C2D-9E3F-0A1B2C3D4E5F/IMG_0101.png";
            MBFileRecord record = BackupFilesManger.GetDelPathInMbdb(backup, new[] { attachment }).Single();
            Assert.Equal("MediaDomain", record.Domain);
            string file = Path.Combine(backup, record.key.Substring(0, 2), record.key);
            Assert.True(File.Exists(file));

            Assert.True(BackupFilesManger.DelManifestBackupFiles(backup, new[] { record }));
            Assert.False(File.Exists(file));
            Assert.Null(ManifestRecord(record.key));

            Assert.True(BackupFilesManger.DelFilesInMbdb(backup, new[] { "/Recordings" }));
            Assert.Null(ManifestRecord(BackupFilesManger.GetBackupFileName("MediaDomain", "Media/Recordings/Recordings.db")));
            Assert.NotNull(ManifestRecord(BackupFilesManger.GetBackupFileName("CameraRollDomain", "Media/PhotoData/Photos.sqlite")));
            Assert.True(BackupFilesManger.DelFilesInMbdb(backup, new[] { "/var/mobile/Media/PhotoData/Photos.sqlite" }));
            Assert.Null(ManifestRecord(BackupFilesManger.GetBackupFileName("CameraRollDomain", "Media/PhotoData/Photos.sqlite")));
        }

        [Fact]
        public void ManifestRecordsKeepTheirDigestsAndReferences()
        {
            string backup = SampleDevice.Backup(backupDir);
            string sms = Path.Combine(backup, "3d", SmsKey);
            byte[] hash = BackupFilesManger.GetBackupFileHash(sms);
            // no file to take the new digest from: the record stays as it was
            Assert.False(BackupFilesManger.ModifyBackupManifest(backup, SmsKey, Path.Combine(backup, "missing"), hash));
            Assert.NotNull(ManifestRecord(SmsKey));

            // a digest kept in NS.data that is not the source's is not replaced
            NSPropertyList plist = PListHelper.PropFromPlist(ManifestRecord(SmsKey));
            byte[] other = Enumerable.Repeat((byte)7, 20).ToArray();
            ((NSArray)plist.ContentDict["$objects"])[3] = new NSDictionary { { "NS.data", other } };
            Manifest("update Files set file = @file where fileID = @key", "@file", PListHelper.ToPlist(plist), SmsKey);
            BackupFilesManger.ModifyBackupManifest(backup, SmsKey, sms, hash);
            Assert.True(Contains(ManifestRecord(SmsKey), other));

            // a folder has no digest; its Digest would name the class descriptor
            MBFileRecord folder = new MBFileRecord { Domain = "HomeDomain", Path = "Library/Notes", Fileytype = MbdbFileType.Folder, Mode = 0x41ed };
            folder.key = BackupFilesManger.GetBackupFileName(folder.Domain, folder.Path);
            folder.TimeCreated = folder.TimeModify = folder.TimeAccess = DateTime.Now;
            Assert.True(ManifestDBManger.AddNode(Path.Combine(backup, "Manifest.db"), folder, null, false));
            NSDictionary file = (NSDictionary)((NSArray)PListHelper.PropFromPlist(ManifestRecord(folder.key)).ContentDict["$objects"])[1];
            Assert.False(file.ContainsKey("Digest"));
        }

        private byte[] ManifestRecord(string key)
        {
            return Manifest("select file from Files where fileID = @key", "@key", key, key) as byte[];
        }

        private object Manifest(string sql, string name, object value, string key)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(backupDir, SampleDevice.Udid, "Manifest.db")))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    command.Parameters.AddWithValue(name, value);
                    command.Parameters.AddWithValue("@key", key);
                    return command.ExecuteScalar();
                }
            }
        }

        private static bool Contains(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
