/*
 * Maintains the Files table of a backup's Manifest.db SQLite database. It creates the database
 * with its schema, and it inserts, rewrites and deletes rows keyed by fileID. Each row's file
 * column holds a plist in NSKeyedArchiver layout describing one MBFile.
 * CreateNodePropertyForManifestDB builds that plist from an MBFileRecord, and ModifyFileIDProperty
 * swaps the 20-byte digest inside an existing one. Each public database method opens its own
 * SqliteHelper on the given path inside a using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Data;
using GALTENEX.Serialization;
using GALTENEX.Common.Data;

namespace GALTENEX.Optimization.IOS
{
    public class ManifestDBManger
    {
        private static string addManifestNode = "insert into Files(fileID, domain, relativePath, flags, file) values(@key, @domain, @devpath, @flag, @property)";
        private static string updateManifestNode = "update Files set file = @property where fileID = @keyname";
        private static string deleteManifestNode = "delete from Files where fileID  = @keyname";
        /// <summary>
        /// fileID is the primary key, so inserting a key that already exists fails. The Properties
        /// table is created but never written in this class.
        /// </summary>
        private static string[] CreateManifestDBSqls = new string[]{"CREATE TABLE Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB)",
                "CREATE TABLE Properties (key TEXT PRIMARY KEY, value BLOB)", 
                "CREATE INDEX FilesDomainIdx ON Files(domain)",
                "CREATE INDEX FilesRelativePathIdx ON Files(relativePath)",
                "CREATE INDEX FilesFlagsIdx ON Files(flags)"};
        public ManifestDBManger()
        {
        }
        /// <summary>
        /// An existing Manifest.db is left untouched and counts as success. True only means that no
        /// exception was thrown. Any exception is logged and gives false.
        /// </summary>
        public static bool CreateNewManifestDB(string backupdir)
        {
            bool rest = true;
            try
            {
                if (!Directory.Exists(backupdir))
                {
                    Directory.CreateDirectory(backupdir);
                }
                string manifestDBPath = Path.Combine(backupdir, "Manifest.db");
                if (!File.Exists(manifestDBPath))
                {
                    if (SqliteHelper.CreateNewDB(manifestDBPath))
                    {
                        using (SqliteHelper helper = new SqliteHelper(manifestDBPath))
                        {
                            foreach (string sql in CreateManifestDBSqls)
                            {
                                helper.ExecuteNonQuery(sql);
                            }
                            helper.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateNewManifestDB failed: " + ex, LogerLevel.Error);
                rest = false;
            }
            return rest;
        }
        /// <summary>
        /// bHash decides whether the stored plist carries a digest. When it does, the digest is
        /// computed from the file at destpath.
        /// </summary>
        public static bool AddNode(string manifestdbpath, MBFileRecord record, string destpath, bool bHash)
        {
            // Add Node To ManifestDB;
            return AddNodeToManifestDB(manifestdbpath, addManifestNode, record, CreateNodePropertyForManifestDB(record, bHash, destpath));
        }
        /// <summary>
        /// Stops at the first key whose delete affects no row and returns false. Rows deleted
        /// before that point stay deleted, because the statements are not wrapped in a transaction.
        /// An empty array returns true.
        /// </summary>
        public static bool DeleteNode(string manifestdbpath, MBFileRecord[] records)
        {
            bool bret = true;
            bool bSig = true;
            using (SqliteHelper helper = new SqliteHelper(manifestdbpath))
            {
                foreach (var item in records)
                {
                    bSig = (helper.ExecuteNonQuery(ManifestDBManger.deleteManifestNode, new SQLiteParameter("@keyname", item.key)) > 0);
                    if (!bSig)
                    {
                        bret = bSig;
                        break;
                    }
                }
                helper.Close();
            }
            return bret;
        }
        /// <summary>
        /// Rebuilds the whole plist from the record. When bHash is false, the database is not
        /// opened and true is returned.
        /// </summary>
        public static bool ModifyNode(string manifestdbpath, MBFileRecord record, bool bHash, string srcpath, string destpath)
        {
            bool bret = true;
            if (bHash)
            {
                using (SqliteHelper helper = new SqliteHelper(manifestdbpath))
                {
                    bret = helper.ExecuteNonQuery(ManifestDBManger.updateManifestNode, new SQLiteParameter("@property", CreateNodePropertyForManifestDB(record, bHash, destpath)), 
                        new SQLiteParameter("@keyname", record.key)) > 0;
                }
            }
            return bret;
        }
        /// <summary>
        /// Unlike the overload above, this one keeps the stored plist and only swaps the digest. It
        /// returns false when the row is missing, the plist cannot be parsed, either hash is null,
        /// or the update touches no row.
        /// </summary>
        public static bool ModifyNode(string manifestdbpath, string key, string destpath, byte[] srcHash)
        {
            bool bret = true;
            using (SqliteHelper helper = new SqliteHelper(manifestdbpath))
            {
                byte[] property = ManifestDBManger.SetNodeNewProperty(helper, key, destpath, srcHash);
                bret = property != null && helper.ExecuteNonQuery(ManifestDBManger.updateManifestNode, new SQLiteParameter("@property", property),
                    new SQLiteParameter("@keyname", key)) > 0;
            }
            return bret;
        }
        private static byte[] SetNodeNewProperty(SqliteHelper helper, string key, string destpath, byte[] srcHash)
        {
            byte[] filepropertybuffer = null;
            if (helper != null)
            {
                // The key is embedded in a quoted SQL literal, so single quotes are doubled. For
                // example, a'b becomes 'a''b'.
                string safekey = key == null ? null : key.Replace("'", "''");
                string strsql = string.Format("select file as property from Files where fileID = '{0}'", safekey);
                byte[] buffer = GetBackupFileProperty(helper, strsql);
                if (buffer != null)
                {
                    byte[] destHash = BackupFilesManger.GetBackupFileHash(destpath);
                    filepropertybuffer = ManifestDBManger.ModifyFileIDProperty(buffer, destHash, srcHash);
                }
            }
            return filepropertybuffer;
        }
        /// <summary>
        /// Scans $objects for the first 20-byte value that IOSUtils.FindIndex matches against
        /// srcHash at offset 0. The value may be a raw byte array or the NS.data entry of a
        /// dictionary, and it is replaced in place with destHash. If nothing matches, the plist is
        /// still re-serialized and returned unchanged, so the caller's update still succeeds.
        /// </summary>
        private static byte[] ModifyFileIDProperty(byte[] srcProperty, byte[] destHash, byte[] srcHash)
        {
            if(srcProperty != null && destHash != null && srcHash != null)
            {
                NSPropertyList plist = PListHelper.PropFromPlist(srcProperty);
                if (plist != null)
                {
                    NSArray objects;
                    if ((objects = plist.ContentDict.TryGetValue("$objects", (NSArray)null)) != null)
	                {
                        for (int i = 0; i < objects.Count; i++)
                        {
                            if(objects[i] is byte[])
                            {
                                byte[] digest = objects[i] as byte[];
                                if (digest.Length != 20)
                                {
                                    continue;
                                }
                                if(IOSUtils.FindIndex(digest, srcHash, 0) == 0)
                                {
                                    // Remove and insert at the same index keeps every CF$UID
                                    // reference to later objects valid.
                                    objects.RemoveAt(i);
                                    objects.Insert(i, destHash);
                                    break;
                                }
                            }
                            else if(objects[i] is NSDictionary)
                            {
                                NSDictionary dic = objects[i] as NSDictionary;
                                if(dic != null)
                                {
                                    if(dic.ContainsKey("NS.data"))
                                    {
                                        byte[] digest = dic.TryGetValue("NS.data", new byte[1]) as byte[];
                                        if(digest != null && digest.Length == 20 && IOSUtils.FindIndex(digest, srcHash, 0) == 0)
                                        {
                                            dic.Remove("NS.data");
                                            dic.Add("NS.data", destHash);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
		            }
                    return PListHelper.ToPlist(plist);
                }
            }
            return null;
        }
        /// <summary>
        /// Only the first row's "property" column is read. This column is the alias given to file
        /// in the select statement.
        /// </summary>
        private static byte[] GetBackupFileProperty(SqliteHelper helper, string strsql)
        {
            if (helper != null)
            {
                DataTable dt = helper.ExecuteDataTable(strsql);
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        return IOSUtils.SafeGetBuffer(row, "property");
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The NSKeyedArchiver envelope points $top.root at UID 1, which is the MBFile dictionary
        /// at index 1 of $objects.
        /// </summary>
        private static byte[] CreateNodePropertyForManifestDB(MBFileRecord record, bool bHash, string localpath)
        {
            NSDictionary rootUid = new NSDictionary();
            rootUid.Add("CF$UID", 1);
            NSDictionary topDict = new NSDictionary();
            topDict.Add("root", rootUid);
            NSDictionary tops = new NSDictionary
            {
                {"$archiver", "NSKeyedArchiver"}
            };
            tops.Add("$objects", CreateNodePropertyDataForManifestDB(record, localpath, bHash));
            tops.Add("$top", topDict);
            tops.Add("$version", 100000);

            return PListHelper.ToPlist(tops);
        }
        /// <summary>
        /// The UIDs must match the array order built below: index 0 is "$null", 1 is the MBFile, 2
        /// is the path, 3 is the digest when bHash is true, and the class dictionary comes last. So
        /// the class sits at UID 4 with a hash and at UID 3 without one, and Digest is UID 3.
        /// </summary>
        private static NSArray CreateNodePropertyDataForManifestDB(MBFileRecord record, string localpath, bool bHash)
        {
            NSDictionary classUid = new NSDictionary();
            if (bHash)
            {
                classUid.Add("CF$UID", 4);
            }
            else
            {
                classUid.Add("CF$UID", 3);
            }
            NSDictionary digestUid = new NSDictionary();
            digestUid.Add("CF$UID", 3);
            NSDictionary pathUid = new NSDictionary();
            pathUid.Add("CF$UID", 2);
            NSDictionary mbFile = new NSDictionary();
            mbFile.Add("$class", classUid);
            mbFile.Add("Birth", IOSUtils.DateTimeTo1970(record.TimeCreated));
            if (bHash)
            {
                mbFile.Add("Digest", digestUid);
            }
            mbFile.Add("GroupID", 501);
            mbFile.Add("InodeNumber", record.inode);
            mbFile.Add("LastModified", IOSUtils.DateTimeTo1970(record.TimeModify));
            mbFile.Add("LastStatusChange", IOSUtils.DateTimeTo1970(record.TimeAccess));
            mbFile.Add("Mode", record.Mode);
            // Folders get ProtectionClass 0 and every other file type gets 3. The owner and group
            // are both fixed at 501.
            if (record.Fileytype == MbdbFileType.Folder)
            {
                mbFile.Add("ProtectionClass", 0);
            }
            else
            {
                mbFile.Add("ProtectionClass", 3);
            }
            mbFile.Add("RelativePath", pathUid);
            mbFile.Add("Size", record.FileLength);
            mbFile.Add("UserID", 501);

            NSArray classArray = new NSArray();
            classArray.Add("MBFile");
            classArray.Add("NSObject");

            NSDictionary clsName = new NSDictionary();
            clsName.Add("$classes", classArray);
            clsName.Add("$classname","MBFile");

            NSArray arr = new NSArray();
            arr.Add("$null");
            arr.Add(mbFile);
            arr.Add(record.Path);
            if (bHash)
            {
                arr.Add(BackupFilesManger.GetBackupFileHash(localpath));
            }
            arr.Add(clsName);
            return arr;
        }
        /// <summary>
        /// The insert always uses addManifestNode. The flags column receives the numeric value of
        /// the record's Fileytype.
        /// </summary>
        private static bool AddNodeToManifestDB(string manifestdb, string cmdtext, MBFileRecord record, byte[] byProperty)
        {
            bool bret = true;
            using (SqliteHelper helper = new SqliteHelper(manifestdb))
            {
                bret = (helper.ExecuteNonQuery(ManifestDBManger.addManifestNode, GetAddSqliteParames(record.Domain, record.Path, byProperty, record.key, (int)record.Fileytype)) > 0);
            }
            return bret;
        }
        private static SQLiteParameter[] GetAddSqliteParames(
           string domain, string relativePath, byte[] byProperty, string keyname, int flag)
        {
            return new List<SQLiteParameter>
                {
                    new SQLiteParameter("@key",keyname),
                    new SQLiteParameter("@domain", domain),
                    new SQLiteParameter("@devpath", relativePath),
                    new SQLiteParameter("@flag", flag),
                    new SQLiteParameter("@property",byProperty)
                }.ToArray();
        }
    }
}
