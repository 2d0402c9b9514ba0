/*
 * Edits a contacts address book held as two SQLite files inside a device backup folder: a main
 * database and an image database. BeginWrite hashes both originals and copies them. OpenDB opens
 * SqliteHelper connections on those copies, and the read and delete methods then work only on the
 * copies. EndWrite can copy the edited files back, record them in the backup manifest with the
 * saved hashes, and then remove the copies. The reading path is GetContacts, which fills
 * allAccounts and accountNameList through SelectAccounts and then turns each person row into a
 * Contact through ConvertToContact and its property loaders. Behaviour splits on
 * device.OSVersion.Major: version 10 and later uses the guid column and the sequence-number change
 * tables, while 5 to 7 control how account identifiers are parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Data.SQLite;

using ZALRELIN.Common.Data;
using WUL.Localization;
using WUL;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Holds one device's backup location, the two open database helpers and the account data
    /// loaded for the current read. Instance members are not synchronised, so one instance should
    /// be driven by one caller at a time.
    /// </summary>
    internal class ContactDB
    {
        /// <summary>
        /// Connection to the copy of the main database. It is null until OpenDB and again after
        /// DisconnectDB, and every query in this class except the image lookups and deletes runs
        /// through it.
        /// </summary>
        private SqliteHelper addressHelper;
        /// <summary>
        /// Connection to the copy of the image database. Only DelLocalRecord, Clear and
        /// GetImageData use it.
        /// </summary>
        private SqliteHelper imageHelper;
        /// <summary>
        /// Accounts loaded by the latest GetContacts call. ConvertToContact looks up each row's
        /// StoreID in this list, so the list must be loaded before any contact is converted.
        /// </summary>
        private List<ContactAccount> allAccounts;
        /// <summary>
        /// Account names handed out since the last SelectAccounts call. GetAccountName checks this
        /// list to keep display names unique, and ConvertToAccount adds the local name to it
        /// directly.
        /// </summary>
        private List<string> accountNameList;
        private SmartDevice device;
        /// <summary>
        /// Number of Local accounts at the tail of the list being built by SelectAccounts. It sets
        /// the insertion index for non-local accounts.
        /// </summary>
        private int localAccountCount;
        /// <summary>
        /// Backup folder for this device: the backup directory joined with the device UUID.
        /// UpdateMbDbFile also passes it to the manifest update.
        /// </summary>
        private string dbDir;
        /// <summary>
        /// File names used when the database files sit directly in dbDir, for devices below major
        /// version 10. Each working copy uses the same name with "_copy" appended.
        /// </summary>
        private const string AddressDBName = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        private const string AddressImageDBName = "cd6702cea29fe89cf280a76794405adb17f9a0ee";
        private const string AddressDBCopyName = "31bb7ba8914766d4ba40d6dfb6113c8b614be442_copy";
        private const string AddressImageDBCopyName = "cd6702cea29fe89cf280a76794405adb17f9a0ee_copy";

        /// <summary>
        /// Passed to every Contact created in ConvertToContact. This class only hands it on.
        /// </summary>
        private IOSClearUpManager manager;
        private string addressPath;
        private string addressCopyPath;
        private string addressImgPath;
        private string addressImgCopyPath;
        /// <summary>
        /// Backup hashes of the original files, taken in BeginWrite before copying. EndWrite hands
        /// them to the manifest update, so BeginWrite must run before EndWrite(true).
        /// </summary>
        private byte[] hashDB;
        private byte[] hashImageDB;

        /// <summary>
        /// The SQL function is registered first so that it exists before OpenDB creates any
        /// connection. Only paths are computed here; no file is opened.
        /// </summary>
        public ContactDB(IOSClearUpManager manager, SmartDevice device)
        {
            InitRegisterSqlFun();
            accountNameList = new List<string>();
            this.device = device;
            this.manager = manager;


            // Every path below hangs under this folder, which is the backup root joined with the
            // device UUID.
            dbDir = Path.Combine(device.BackupDir, device.UUID);

            // From major version 10 each file sits in a subfolder named after the first two
            // characters of its file name, for example "31/" for the main database. Older layouts
            // keep the files flat in dbDir, built from the constants.
            if (device.OSVersion.Major >= 10)
            {
                this.addressPath = Path.Combine(dbDir, @"31/31bb7ba8914766d4ba40d6dfb6113c8b614be442");
                this.addressCopyPath = Path.Combine(dbDir, @"31/31bb7ba8914766d4ba40d6dfb6113c8b614be442_copy");
                this.addressImgPath = Path.Combine(dbDir, @"cd/cd6702cea29fe89cf280a76794405adb17f9a0ee");
                this.addressImgCopyPath = Path.Combine(dbDir, @"cd/cd6702cea29fe89cf280a76794405adb17f9a0ee_copy");
            }
            else
            {
                this.addressPath = Path.Combine(dbDir, AddressDBName);
                this.addressCopyPath = Path.Combine(dbDir, AddressDBCopyName);
                this.addressImgPath = Path.Combine(dbDir, AddressImageDBName);
                this.addressImgCopyPath = Path.Combine(dbDir, AddressImageDBCopyName);
            }
        }

        /// <summary>
        /// Both helpers point at the copies, so the originals stay untouched until EndWrite copies
        /// back. Call BeginWrite first so the copies exist. Calling OpenDB again replaces the
        /// helper references without closing the old ones.
        /// </summary>
        public void OpenDB()
        {
            this.addressHelper = new SqliteHelper(this.addressCopyPath);
            this.imageHelper = new SqliteHelper(this.addressImgCopyPath);
        }

        /// <summary>
        /// Returns true only when both originals exist and both hashes and both copies succeed. A
        /// missing file returns false without logging. Any exception is logged and also returns
        /// false, and a copy made before the failure stays on disk.
        /// </summary>
        public bool BeginWrite()
        {
            if (File.Exists(this.addressPath) && File.Exists(this.addressImgPath))
            {
                try
                {
                    // The hashes are read from the untouched originals before any edit, and
                    // EndWrite passes these exact values to the manifest update.
                    this.hashDB = BackupFilesManger.GetBackupFileHash(this.addressPath);
                    this.hashImageDB = BackupFilesManger.GetBackupFileHash(this.addressImgPath);

                    // The overwrite flag replaces copies left behind by an earlier run instead of
                    // failing on an existing file.
                    File.Copy(this.addressPath, this.addressCopyPath, true);
                    File.Copy(this.addressImgPath, this.addressImgCopyPath, true);
                    return true;
                }
                catch (Exception e)
                {
                    Loger.WriteLine(e, false, "Copy ContactDB File");
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless both copies exist. With needOverwriteSrc true it copies both files
        /// back over the originals, then updates the manifest for each and calls DeepClean. With
        /// false the edits are discarded. In both cases the copies are then deleted. An exception
        /// at any step is logged, and the steps after it are skipped, including the deletion of the
        /// copies.
        /// </summary>
        public void EndWrite(bool needOverwriteSrc)
        {
            if (File.Exists(this.addressCopyPath) && File.Exists(this.addressImgCopyPath))
            {
                try
                {
                    SQLiteHelper.IsSqliteFile(this.addressCopyPath);
                    if (needOverwriteSrc)
                    {
                        Loger.WriteLine("Start copy ContactDB to src", LogerLevel.Error);
                        // The main database is copied back before the image database. If the
                        // second copy fails, the first original has already been replaced and the
                        // manifest is not updated.
                        File.Copy(this.addressCopyPath, this.addressPath, true);
                        File.Copy(this.addressImgCopyPath, this.addressImgPath, true);
                        Loger.WriteLine("End copy ContactDB to src", LogerLevel.Error);

                        // The manifest is updated only after both files are back in place. The
                        // hash passed in is the one taken in BeginWrite, not a hash of the edited
                        // file. The boolean result is ignored here.
                        this.UpdateMbDbFile(this.addressPath, hashDB);
                        this.UpdateMbDbFile(this.addressImgPath, hashImageDB);
                        this.DeepClean();
                    }

                    // The copies are removed whether or not they were written back. The helpers
                    // should be closed first (DisconnectDB) so the files are not still held open.
                    File.Delete(this.addressCopyPath);
                    File.Delete(this.addressImgCopyPath);
                }
                catch (Exception e)
                {
                    Loger.WriteLine(e, false, "Copy ContactDB File To Src");
                }
            }
        }

        /// <summary>
        /// Updates the manifest entry for one database file and logs on failure. The return value
        /// reports whether BackupFilesManger accepted the change.
        /// </summary>
        private bool UpdateMbDbFile(string filepath, byte[] filehash)
        {
            // The hash-style file names contain no dot, so GetFileNameWithoutExtension returns the
            // whole file name as the manifest key.
            bool result = BackupFilesManger.ModifyBackupManifest(dbDir, Path.GetFileNameWithoutExtension(filepath), filepath, filehash);
            if (!result)
            {
                Loger.WriteLine(string.Format("ModifyMbdbFileForDB Failed: {0} ", filepath), LogerLevel.Error);
            }
            return result;
        }

        /// <summary>
        /// Does nothing except return true. EndWrite calls it after the manifest updates and
        /// ignores the result.
        /// </summary>
        private bool DeepClean()
        {
            return true;
        }
#region const code for clean contacts
        private class ContactSql
        {
            /// <summary>
            /// Used by FillContactInfoById to load the store and external identifier needed to
            /// write a deletion change record. The iOS10 variant also returns guid.
            /// </summary>
            public static string GetContactInfoFromId = @"select ExternalIdentifier as exIdentify, StoreID as accountId  from ABPerson  where ROWID = @id";
            public static string GetContactInfoFromId_iOS10 = @"select ExternalIdentifier as exIdentify, StoreID as accountId , guid from ABPerson  where ROWID = @id";
            public static string DeleteGroups = @"DELETE FROM ABGroupMembers WHERE member_id = @id";
            public static string DeletePerson = @"DELETE FROM ABPerson WHERE ROWID = @id";

            /// <summary>
            /// SelectSubItems must run before DeleteHeadSubItem. The UIDs it returns are the
            /// parent_id keys that DeleteSbuItems uses in ABMultiValueEntry, and they would be lost
            /// once the ABMultiValue rows are gone.
            /// </summary>
            public static string SelectSubItems = @"SELECT UID as uid FROM ABMultiValue WHERE record_id = @id";
            public static string DeleteSbuItems = @"DELETE FROM ABMultiValueEntry WHERE parent_id = @uid";
            public static string DeleteHeadSubItem = @"DELETE FROM ABMultiValue WHERE record_id = @id";

            public static string DeletePersonBasic = @"DELETE FROM ABPersonBasicChanges WHERE record = @id";

            public static string DeleteSearchSql1 = @"DELETE FROM ABPersonFullTextSearch_content WHERE docid = @id";
            public static string DeleteSearchSql2 = @"DELETE FROM ABPersonFullTextSearch_docsize WHERE docid = @id";
            public static string DeleteSearchKey = @"DELETE FROM ABPersonSearchKey WHERE person_id = @id";

            public static string DeleteImageSql1 = @"DELETE FROM ABThumbnailImage WHERE record_id = @id";
            public static string DeleteImageSql2 = @"DELETE FROM ABFullSizeImage WHERE record_id = @id";

            public static string InsertDeleteiCloud = @"insert into ABPersonChanges(record, type, ExternalIdentifier, StoreID) values(@id, 2, @exIdentify, @accountId)"; //type 2 is deletion.
            public static string InsertDeleteiCloudGroup = @"insert into ABGroupChanges(record, type, ExternalIdentifier, StoreID) values(@groupid, 2, @exIdentify, @accountId)"; //type 2 is deletion.
            /// <summary>
            /// The iOS10 change inserts also carry sequence_number, and the person variant carries
            /// guid and a fixed Changes value of 0. These are the statements DeliCloudRecordiOS10
            /// and DeliCloudGroup10 run.
            /// </summary>
            public static string InserDeleteiCloudGroup_iOS10 = @"insert into ABGroupChanges(record, type, sequence_number, ExternalIdentifier, StoreID) values(@groupid, 2, @seqnum, @exIdentify, @accountId)"; //type 2 is deletion.
            public static string InserDeleteiCloud_iOS10 = @"insert into ABPersonChanges(record, type, sequence_number, ExternalIdentifier, StoreID, guid, Changes) values(@id, 2, @seqnum, @exIdentify, @accountId, @guid, 0)"; //type 2 is deletion.

            /// <summary>
            /// Rows in ClientSequence link a sequence number to a client identifier.
            /// BeforeDeliCloudRecord uses the count query to choose between update and insert for
            /// one sequence number.
            /// </summary>
            public static string InsertClientSequence = @"Insert into ClientSequence(sequence_number, client_identifier) values(@seqnum, @clientid)";
            public static string UpdateClientSequence = @"Update ClientSequence set client_identifier = @clientid where sequence_number = @seqnum";
            public static string selectCountClientSeqence = @"select count(*) from ClientSequence where sequence_number = @seqnum";

            /// <summary>
            /// The database property __CPRecordSequenceNumber holds the current sequence number.
            /// GetCurSeqNum reads it and EndDeliCloudRecord overwrites it.
            /// </summary>
            public static string UpdateMaxSeqnum = @"Update _SqliteDatabaseProperties set value = @seqnum where key = '__CPRecordSequenceNumber'";
            public static string selectMaxSeqnum = @"select value as seqnum from _SqliteDatabaseProperties where key = '__CPRecordSequenceNumber'";
            /// <summary>
            /// The store id is appended as text by GetClientId, so this string ends with "= ".
            /// </summary>
            public static string selectClientId = @"select client_identifier as clientid from ClientCursor where store_id = ";
            /// <summary>
            /// GetStoreId reads this through ExecuteIntScalar, so only a single integer result is
            /// used.
            /// </summary>
            public static string selectStoreId = @"select ROWID from ABStore where Type = 4";

            /// <summary>
            /// Tables emptied one by one by Clear. The trailing spaces in some names are harmless
            /// after "DELETE FROM ". ABGroup comes first, and the image tables are cleared
            /// separately on the image helper.
            /// </summary>
            public static List<string> clearTables = new List<string>()
            {
                "ABGroup",
                "ABGroupMembers",
                "ABPerson ",
                "ABMultiValueEntry ",
                "ABMultiValue ",
                "ABPersonBasicChanges  ",
                "ABPersonFullTextSearch_content ",
                "ABPersonFullTextSearch_docsize  ",
                "ABPersonFullTextSearch_segdir ",
                "ABPersonFullTextSearch_segments ",
                "ABPersonSearchKey ",
                "ABPhoneLastFour ",
                "FirstSortSectionCount ",
                "FirstSortSectionCountTotal ",
                "LastSortSectionCount ",
                "LastSortSectionCountTotal "
            };

            public static string ClearImageSql1 = @"DELETE FROM ABThumbnailImage";
            public static string ClearImageSql2 = @"DELETE FROM ABFullSizeImage ";
            /// <summary>
            /// Keeps labels written in the wrapped _$!&lt;...&gt;!$_ form that SetLabel decodes,
            /// and deletes the rest.
            /// </summary>
            public static string ClearCustomLabels = @"DELETE FROM ABMultiValueLabel WHERE value NOT LIKE '_$!<%' AND value NOT LIKE '%>!$_'";

            /// <summary>
            /// LEFT JOIN keeps persons whose StoreID has no ABStore row. Their storeName and
            /// storeType come back null. The aliases (id, exIdentify, accountId, FirstPro and so
            /// on) are the column names ConvertToContact reads.
            /// </summary>
            public static string GetBaseInfo_ABPerson = @"SELECT a.ROWID as id, First, Last, Middle, FirstPhonetic as FirstPro, MiddlePhonetic as MiddlePro, LastPhonetic as LastPro, Organization as org, Department as depart, Note as note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate as createTime, ModificationDate as modifyTime, a.ExternalIdentifier as exIdentify, StoreID as accountId, DisplayName as displayName, a.ExternalModificationTag as exModifyTag, a.ExternalUUID as uuid, FirstSortSection as firstSec, LastSortSection as lastSec, FirstSortLanguageIndex as firstIndex, LastSortLanguageIndex as lastIndex, PersonLink, ImageURI as uri, IsPreferredName, b.Name as storeName, b.Type as storeType FROM ABPerson a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";
            public static string GetBaseInfo_ABPersoniOS10 = @"SELECT a.ROWID as id,  a.guid, First, Last, Middle, FirstPhonetic as FirstPro, MiddlePhonetic as MiddlePro, LastPhonetic as LastPro, Organization as org, Department as depart, Note as note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate as createTime, ModificationDate as modifyTime, a.ExternalIdentifier as exIdentify, StoreID as accountId, DisplayName as displayName, a.ExternalModificationTag as exModifyTag, a.ExternalUUID as uuid, FirstSortSection as firstSec, LastSortSection as lastSec, FirstSortLanguageIndex as firstIndex, LastSortLanguageIndex as lastIndex, PersonLink, ImageURI as uri, IsPreferredName, b.Name as storeName, b.Type as storeType FROM ABPerson a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";
            /// <summary>
            /// Both filters are built on the base query without the guid column. Because the join
            /// is a LEFT JOIN, a person with no matching store has a null Type and fails both "= 0"
            /// and "!= 0".
            /// </summary>
            public static string GetInfoExpLocal_ABPerson = GetBaseInfo_ABPerson + " WHERE b.Type != 0";
            public static string GetLocalInfo_ABPerson = GetBaseInfo_ABPerson + " WHERE b.Type = 0";

            /// <summary>
            /// Lists only stores that own at least one person or group.
            /// </summary>
            private static string GetAccounts = @"SELECT ROWID as id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ExternalSyncTag as syncTag FROM ABStore WHERE (ROWID in (SELECT StoreID FROM ABPerson) OR ROWID in (SELECT StoreID FROM ABGroup)) ";
            public static string SelectLocalAccount = GetAccounts + " AND Type = 0";
            public static string SelectOtherAccount = GetAccounts + " AND Type != 0";
            /// <summary>
            /// The appended "OR Type = 0" also brings in local stores that own nothing. ORDER BY
            /// Type returns local stores first, and SelectAccounts then moves them to the end of
            /// its list.
            /// </summary>
            public static string SelectAllAccount = GetAccounts + " OR Type = 0 ORDER BY Type";

            /// <summary>
            /// Same LEFT JOIN pattern as the person query. The iOS10 variant adds guid, which
            /// ConvertToGroup reads on those devices.
            /// </summary>
            public static string GetGroups_ABGroup = "SELECT a.ROWID as id, a.Name, a.ExternalIdentifier as exIdentify, StoreID, ExternalUUID as uuid, a.ExternalModificationTag as tag, b.Name as storeName, b.Type as storeType FROM ABGroup a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";
            public static string GetGroups_ABGroupiOS10 = "SELECT a.ROWID as id, a.Name, a.ExternalIdentifier as exIdentify, a.guid, StoreID, ExternalUUID as uuid,  a.ExternalModificationTag as tag, b.Name as storeName, b.Type as storeType FROM ABGroup a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";

            public static string SelectLocalGroups = GetGroups_ABGroup + " WHERE b.Type = 0";
            public static string SelectExpLocGroups = GetGroups_ABGroup + "WHERE b.Type != 0";

            /// <summary>
            /// The {0} placeholders are filled by string.Format with the integer contact id in
            /// GetGroupsBymemId.
            /// </summary>
            public static string GetMembersByGroupId_ABGroupMembers = @"SELECT member_id as id FROM ABGroupMembers WHERE group_id = {0}";
            public static string GetGroupsByMemberId_ABGroupMembers = @"SELECT UID, group_id as id FROM ABGroupMembers WHERE member_id = {0}";


            /// <summary>
            /// Returns one row per multi-value of the given property number for one record. The
            /// label text comes from ABMultiValueLabel and may still be in the wrapped form that
            /// SetLabel unwraps.
            /// </summary>
            public static string GetMultiValues_ABMultiValue = @"SELECT UID, a.value as value, a.identifier as identifier, b.value as label FROM ABMultiValue a LEFT JOIN ABMultiValueLabel b ON a.label = b.rowid WHERE a.record_id = @recordId AND a.property = @property ";
            /// <summary>
            /// The label column is the key name from ABMultiValueEntryKey, which SetAddresses
            /// compares against SubPropertyKind names.
            /// </summary>
            public static string GetALLSubProperties_ABMultiValueEntry = @"SELECT b.value as label, a.value as value FROM ABMultiValueEntry a LEFT JOIN ABMultiValueEntryKey b ON a.key = b.rowid ";
            public static string GetSubPropertiesByUID_ABMultiValueEntry = GetALLSubProperties_ABMultiValueEntry + " WHERE a.parent_id = {0}";

            public static string GetThumbImg = @"SELECT data FROM ABThumbnailImage WHERE record_id = {0}";
            public static string GetSrcImg = @"SELECT data FROM ABFullSizeImage WHERE record_id = {0}";
        }
#endregion

#region const code for get data from db
        /// <summary>
        /// Static wrappers that call the parameterised SqliteHelper overload when parameters are
        /// given and the plain overload when they are null.
        /// </summary>
        private class SqliteMethods
        {
            /// <summary>
            /// Runs a non-query and throws ArgumentException, with the SQL in its message, when
            /// zero rows change and allowZero is false. Every call in this class passes true, so
            /// deleting or updating nothing is not an error.
            /// </summary>
            public static void ExcuteSql(SqliteHelper dataHelper, string sql, SQLiteParameter[] sqlParams, bool allowZero)
            {
                int result = 0;

                if (sqlParams != null)
                {
                    result = dataHelper.ExecuteNonQuery(sql, sqlParams);
                }
                else
                {
                    result = dataHelper.ExecuteNonQuery(sql);
                }

                if (result == 0 && !allowZero)
                {
                    throw new ArgumentException("没有一行受影响！ " + sql);
                }
            }

            /// <summary>
            /// Convenience overload with no parameters.
            /// </summary>
            public static List<object> GetObjList(SqliteHelper sqlHelper, string sql, string param)
            {
                return SqliteMethods.GetObjList(sqlHelper, sql, null, param);
            }

            /// <summary>
            /// Collects one column, named by param, from every row. No rows gives an empty list. A
            /// null table from the helper throws instead, and row[param] throws if the column is
            /// missing.
            /// </summary>
            public static List<object> GetObjList(SqliteHelper sqlHelper, string sql, SQLiteParameter[] sqlParams, string param)
            {
                List<object> objList = new List<object>();
                DataTable dataTable;
                if (sqlParams != null)
                {
                    dataTable = sqlHelper.ExecuteDataTable(sql, sqlParams);
                }
                else
                {
                    dataTable = sqlHelper.ExecuteDataTable(sql);
                }

                if (dataTable != null)
                {
                    if (dataTable.Rows != null && dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            objList.Add(row[param]);
                        }
                    }
                    return objList;
                }

                throw new ArgumentException("获取列表失败！: " + sql);
            }

            /// <summary>
            /// Convenience overload with no parameters.
            /// </summary>
            public static DataRowCollection GetDatarows(SqliteHelper sqlHelper, string sql)
            {
                return SqliteMethods.GetDatarows(sqlHelper, sql, null);
            }

            /// <summary>
            /// Unlike GetObjList, a null table is reported as null rather than thrown, so every
            /// caller checks the result before looping.
            /// </summary>
            public static DataRowCollection GetDatarows(SqliteHelper sqlHelper, string sql, SQLiteParameter[] sqlParams)
            {
                DataTable dataTable;
                if (sqlParams != null)
                {
                    dataTable = sqlHelper.ExecuteDataTable(sql, sqlParams);
                }
                else
                {
                    dataTable = sqlHelper.ExecuteDataTable(sql);
                }

                if (dataTable != null && dataTable.Rows != null)
                {
                    return dataTable.Rows;
                }

                return null;
            }
        }
#endregion

#region Select Data

        /// <summary>
        /// Reloads the accounts first, then converts each matching person row. Only the All case
        /// picks the iOS10 query with guid. The two filtered cases always use the base query. A
        /// failed database read gives an empty list.
        /// </summary>
        public List<Contact> GetContacts(SelectDataKind kind)
        {
            string sql = string.Empty;
            switch (kind)
            {
                case SelectDataKind.All:
                    {
                        if (device.OSVersion.Major >= 10)
                        {
                            sql = ContactSql.GetBaseInfo_ABPersoniOS10;
                        }
                        else
                        {
                            sql = ContactSql.GetBaseInfo_ABPerson;
                        }
                        break;
                    }
                case SelectDataKind.ExcepectLocal:
                    {
                        sql = ContactSql.GetInfoExpLocal_ABPerson;
                        break;
                    }
                case SelectDataKind.OnlyLocal:
                    {
                        sql = ContactSql.GetLocalInfo_ABPerson;
                        break;
                    }
            }
            // Account data must be loaded before ConvertToContact looks up each row's StoreID.
            // Reloading also clears accountNameList, so numbered account names start again from
            // the same order on every call.
            this.allAccounts = this.SelectAccounts(SelectDataKind.All);
            List<Contact> contacts = new List<Contact>();
            DataRowCollection rowCollection = SqliteMethods.GetDatarows(this.addressHelper, sql);
            if (rowCollection != null)
            {
                foreach (DataRow row in rowCollection)
                {
                    // The try is per row, so a row that fails to convert is logged and skipped
                    // while the rest are still returned.
                    try
                    {
                        Contact contact = this.ConvertToContact(row);
                        contacts.Add(contact);
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine(ex, true, "Get Contacts: ");
                    }
                }
            }
            return contacts;
        }

        /// <summary>
        /// Mirrors GetContacts for ABGroup rows but does not reload accounts. Only the All case
        /// uses the iOS10 query with guid.
        /// </summary>
        public List<ContactGroup> SelectGroups(SelectDataKind kind)
        {
            string sql = string.Empty;
            switch (kind)
            {
                case SelectDataKind.All:
                    {
                        if (device.OSVersion.Major >= 10)
                        {
                            sql = ContactSql.GetGroups_ABGroupiOS10;
                        }
                        else
                        {
                            sql = ContactSql.GetGroups_ABGroup;
                        }
                        break;
                    }
                case SelectDataKind.ExcepectLocal:
                    {
                        sql = ContactSql.SelectExpLocGroups;
                        break;
                    }
                case SelectDataKind.OnlyLocal:
                    {
                        sql = ContactSql.SelectLocalGroups;
                        break;
                    }
            }

            List<ContactGroup> groups = new List<ContactGroup>();
            DataRowCollection rowCollection = SqliteMethods.GetDatarows(this.addressHelper, sql);
            if (rowCollection != null)
            {
                foreach (DataRow row in rowCollection)
                {
                    try
                    {
                        ContactGroup group = this.ConvertToGroup(row);
                        groups.Add(group);
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine(ex, true, "Get Groups");
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Null until GetContacts has run once, after which it holds the list from the latest call.
        /// </summary>
        public List<ContactAccount> Accounts { get { return this.allAccounts; } }

        /// <summary>
        /// Each helper is closed and then set to null, so calling this twice is harmless.
        /// Afterwards GetCurSeqNum and GetClientId fall back to their defaults because they check
        /// for null.
        /// </summary>
        public void DisconnectDB()
        {
            if (this.addressHelper != null)
            {
                this.addressHelper.Close();
                this.addressHelper = null;
            }
            if (this.imageHelper != null)
            {
                this.imageHelper.Close();
                this.imageHelper = null;
            }
        }

        /// <summary>
        /// Rebuilds the account list and resets the name bookkeeping, so names are unique only
        /// within one load. Local accounts go at the end and all others before them, in query
        /// order. For example, rows Local, Exchange, iCloud give [Local], then [Exchange, Local]
        /// (index 1-1=0), then [Exchange, iCloud, Local] (index 2-1=1).
        /// </summary>
        private List<ContactAccount> SelectAccounts(SelectDataKind kind)
        {
            this.accountNameList.Clear();
            this.localAccountCount = 0;

            string sql = string.Empty;
            switch (kind)
            {
                case SelectDataKind.All:
                    {
                        sql = ContactSql.SelectAllAccount;
                        break;
                    }
                case SelectDataKind.ExcepectLocal:
                    {
                        sql = ContactSql.SelectOtherAccount;
                        break;
                    }
                case SelectDataKind.OnlyLocal:
                    {
                        sql = ContactSql.SelectLocalAccount;
                        break;
                    }
            }

            List<ContactAccount> accounts = new List<ContactAccount>();
            DataRowCollection rowCollection = SqliteMethods.GetDatarows(this.addressHelper, sql);

            if (rowCollection != null)
            {
                foreach (DataRow row in rowCollection)
                {
                    try
                    {
                        ContactAccount account = this.ConvertToAccount(row);
                        // A store detected as Facebook keeps the Facebook kind even when its Type
                        // is 0, so it is inserted before the locals and not counted in
                        // localAccountCount.
                        if (account.Kind == AccountKind.Local)
                        {
                            accounts.Add(account);
                            localAccountCount++;
                        }
                        else
                        {
                            accounts.Insert(accounts.Count - localAccountCount, account);
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine(ex, true, "Get Accounts");
                    }
                }
            }

            return accounts;
        }

        /// <summary>
        /// Copies StoreID, ExternalIdentifier and, from version 10, guid into the contact;
        /// DeliCloudRecord needs these values. Returns false only when an exception occurs. If no
        /// row matches, the contact is left unchanged and the method still returns true.
        /// </summary>
        public bool FillContactInfoById(IContact contact)
        {
            bool result = true;
            try
            {
                var sqlParams = new SQLiteParameter[]{
                    new SQLiteParameter("@id", contact.Id)};
                DataTable dt;
                if (device.OSVersion.Major >= 10)
                {
                    dt = this.addressHelper.ExecuteDataTable(ContactSql.GetContactInfoFromId_iOS10, sqlParams);
                }
                else
                {
                    dt = this.addressHelper.ExecuteDataTable(ContactSql.GetContactInfoFromId, sqlParams);
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        contact.AccountId = IOSUtils.SafeGetInt(row, "accountId");
                        contact.ExIdentify = IOSUtils.SafeGetStr(row, "exIdentify");
                        if (device.OSVersion.Major >= 10)
                        {
                            contact.guid = IOSUtils.SafeGetStr(row, "guid");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("FillContactInfoById failed: " + e, LogerLevel.Error);
                result = false;
            }
            return result;
        }

        private enum PropertyKind
        {
            PhoneNumber = 3,
            EmailAddress = 4,
            StreetAddress = 5,
            Date = 12,
            IM = 13,
            RingTone = 16,
            Url = 22,
            RelatedName = 23,
            Social = 46,
            Unknown = -1
        }

        /// <summary>
        /// Member names are compared through ToString with the stored entry key text, so spelling
        /// and case must match the database exactly, including lower-case username, service and
        /// url.
        /// </summary>
        public enum SubPropertyKind
        {
            username,
            service,
            url,
            Country,
            Street,
            ZIP,
            State,
            City,
            CountryCode
        }
#endregion

#region Delete Data
        /// <summary>
        /// Writes a type-2 change row carrying the sequence number and guid, then a ClientSequence
        /// row for the same number with a fixed client identifier. The plain insert does not check
        /// for an existing row, unlike BeforeDeliCloudRecord.
        /// </summary>
        private void DeliCloudRecordiOS10(IContact contact, int seqnum)
        {

            string sql = ContactSql.InserDeleteiCloud_iOS10;
            SQLiteParameter[] sqlParams = {
				new SQLiteParameter("@id", contact.Id),
				new SQLiteParameter("@exIdentify", contact.ExIdentify),
				new SQLiteParameter("@accountId", contact.AccountId),
				new SQLiteParameter("@guid", contact.guid),
                new SQLiteParameter("@seqnum", seqnum)
			};
            SqliteMethods.ExcuteSql(this.addressHelper, sql, sqlParams, true);
            string clientid = "com.apple.MobileAddressBook";
            SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.InsertClientSequence, new SQLiteParameter[]{
                new SQLiteParameter("@seqnum", seqnum),
                new SQLiteParameter("@clientid", clientid)}, true);
        }

        /// <summary>
        /// Older layout: the change row has no sequence number or guid, and no ClientSequence row
        /// is written.
        /// </summary>
        private void DeliCloudRecordiOS9(IContact contact)
        {
            string sql = ContactSql.InsertDeleteiCloud;
            SQLiteParameter[] sqlParams = {
				new SQLiteParameter("@id", contact.Id),
				new SQLiteParameter("@exIdentify", contact.ExIdentify),
				new SQLiteParameter("@accountId", contact.AccountId)
			};
            SqliteMethods.ExcuteSql(this.addressHelper, sql, sqlParams, true);
        }

        /// <summary>
        /// A change record is written only for contacts that have an external identifier and a
        /// non-zero store id. Other contacts are deleted locally with no change record.
        /// </summary>
        private void DeliCloudRecord(IContact contact, int seqnum)
        {
            if (!string.IsNullOrEmpty(contact.ExIdentify) && contact.AccountId != 0)
            {
                if (device.OSVersion.Major >= 10)
                {
                    this.DeliCloudRecordiOS10(contact, seqnum);
                }
                else
                {
                    this.DeliCloudRecordiOS9(contact);
                }
            }
        }

        /// <summary>
        /// Deletes every row tied to one person. Entries are deleted first through the UIDs in
        /// ABMultiValue, then group memberships, the person, the multi-value headers, basic changes
        /// (below version 10 only), search rows, and finally images in the image database. Zero
        /// affected rows is fine. Any exception is logged and returns false, and statements that
        /// ran before it stay applied.
        /// </summary>
        private bool DelLocalRecord(IContact contact)
        {
            int uid = 0;
            SQLiteParameter[] sqlParams = {
				new SQLiteParameter("@id", contact.Id)
			};
            try
            {
                DataTable dt = this.addressHelper.ExecuteDataTable(ContactSql.SelectSubItems, sqlParams);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        uid = IOSUtils.SafeGetInt(row, "uid");
                        SQLiteParameter[] uidParams = {
							new SQLiteParameter("@uid", uid)
						};
                        SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeleteSbuItems, uidParams, true);
                    }
                }

                SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeleteGroups, sqlParams, true);
                SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeletePerson, sqlParams, true);
                SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeleteHeadSubItem, sqlParams, true);

                if (device.OSVersion.Major < 10)
                {
                    SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeletePersonBasic, sqlParams, true);
                }

                SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeleteSearchSql1, sqlParams, true);
                SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeleteSearchSql2, sqlParams, true);
                SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.DeleteSearchKey, sqlParams, true);

                SqliteMethods.ExcuteSql(this.imageHelper, ContactSql.DeleteImageSql1, sqlParams, true);
                SqliteMethods.ExcuteSql(this.imageHelper, ContactSql.DeleteImageSql2, sqlParams, true);

                return true;
            }

            catch (Exception e)
            {
                Loger.WriteLine(e, true, @"<SE_DCPDC>DeleteContact");
                return false;
            }
        }

        /// <summary>
        /// Returns 1 when there is no open helper or the device is below version 10. Otherwise it
        /// returns the stored __CPRecordSequenceNumber value.
        /// </summary>
        public int GetCurSeqNum()
        {
            int seqnum = 1;
            if (this.addressHelper != null && device.OSVersion.Major >= 10)
            {
                seqnum = this.addressHelper.ExecuteIntScalar(ContactSql.selectMaxSeqnum);
            }
            return seqnum;
        }

        /// <summary>
        /// A store id of 0 or a closed helper gives a fixed default identifier. Otherwise the id is
        /// appended to the ClientCursor query and the scalar result is returned.
        /// </summary>
        public string GetClientId(int storeid)
        {
            string clientid = "com.apple.mobilesync";
            if (this.addressHelper != null && storeid != 0)
            {
                string sql = ContactSql.selectClientId + storeid.ToString();
                clientid = this.addressHelper.ExecuteStringScalar(sql);
            }
            return clientid;
        }

        /// <summary>
        /// On version 10 and later with a positive store id, it makes sure a ClientSequence row for
        /// seqnum holds that store's client id: it updates the row when the count is above 0 and
        /// inserts one otherwise. Returns true when skipped. Errors are logged and return false.
        /// </summary>
        public bool BeforeDeliCloudRecord(int storeid, int seqnum)
        {
            bool ret = true;
            if (device.OSVersion.Major >= 10 && storeid > 0)
            {
                try
                {
                    string sql = string.Empty;
                    SQLiteParameter[] parameter;
                    string clientid = GetClientId(storeid);
                    if (this.addressHelper.ExecuteIntScalar(ContactSql.selectCountClientSeqence,
                        new SQLiteParameter("@seqnum", seqnum)) > 0)
                    {
                        sql = ContactSql.UpdateClientSequence;
                        parameter = new SQLiteParameter[]{
                            new SQLiteParameter("@clientid", clientid),
                            new SQLiteParameter("@seqnum", seqnum)
                        };
                    }
                    else
                    {
                        sql = ContactSql.InsertClientSequence;
                        parameter = new SQLiteParameter[]{
                            new SQLiteParameter("@clientid", clientid),
                            new SQLiteParameter("@seqnum", seqnum)
                        };
                    }

                    SqliteMethods.ExcuteSql(this.addressHelper, sql, parameter, true);
                }
                catch (Exception e)
                {
                    ret = false;
                    Loger.WriteLine("BeforeDeliCloudRecord failed: " + e, LogerLevel.Error);
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes maxseq into the stored sequence-number property on version 10 and later.
        /// Exceptions are not caught here and reach the caller. Otherwise the method returns true.
        /// </summary>
        public bool EndDeliCloudRecord(int maxseq)
        {
            bool ret = true;
            if (device.OSVersion.Major >= 10)
            {
                SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.UpdateMaxSeqnum,
                    new SQLiteParameter[]{
                                            new SQLiteParameter("@seqnum", maxseq)},
                                        true);
            }
            return ret;
        }

        /// <summary>
        /// Any failure, including a closed helper, returns 0. GetClientId and BeforeDeliCloudRecord
        /// treat 0 as having no store.
        /// </summary>
        public int GetStoreId()
        {
            int storeid = 0;
            try
            {
                storeid = addressHelper.ExecuteIntScalar(ContactSql.selectStoreId);
            }
            catch
            {
                storeid = 0;
            }
            return storeid;
        }

        /// <summary>
        /// The change record is written before the local rows are removed. It uses ExIdentify,
        /// AccountId and guid as already set on the contact, for example by FillContactInfoById.
        /// The result reflects only DelLocalRecord, and an exception from the change insert leaves
        /// this method without deleting anything.
        /// </summary>
        public bool Delete(IContact contact, int seqnum)
        {
            DeliCloudRecord(contact, seqnum);
            return DelLocalRecord(contact);
        }

        /// <summary>
        /// Empties every listed table of the main database and then both image tables. A failure on
        /// one listed table is swallowed so the next table still runs. The two image deletes share
        /// one try, so if the first fails the second is skipped. It returns true in practice
        /// because the inner catches absorb statement errors.
        /// </summary>
        public bool Clear()
        {
            try
            {
                foreach (string table in ContactSql.clearTables)
                {
                    string sql = "DELETE FROM " + table;
                    try
                    {
                        SqliteMethods.ExcuteSql(this.addressHelper, sql, null, true);
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    SqliteMethods.ExcuteSql(this.imageHelper, ContactSql.ClearImageSql1, null, true);
                    SqliteMethods.ExcuteSql(this.imageHelper, ContactSql.ClearImageSql2, null, true);
                }
                catch (Exception)
                {
                }

                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, true, "Clear Contact");
                return false;
            }
        }
        //iCloud 
        private void DeliCloudGroup10(ContactGroup group, int seqnum)
        {
            // Group counterpart of DeliCloudRecordiOS10: a type-2 row in ABGroupChanges with the
            // sequence number, followed by a ClientSequence row using the same fixed client
            // identifier.
            string sql = ContactSql.InserDeleteiCloudGroup_iOS10;
            SQLiteParameter[] sqlParams = {
				new SQLiteParameter("@groupid", group.Id),
				new SQLiteParameter("@exIdentify", group.ExIdentify),
				new SQLiteParameter("@accountId", group.AccountId),
				new SQLiteParameter("@guid", group.guid),
                new SQLiteParameter("@seqnum", seqnum)
			};
            SqliteMethods.ExcuteSql(this.addressHelper, sql, sqlParams, true);
            string clientid = "com.apple.MobileAddressBook";
            SqliteMethods.ExcuteSql(this.addressHelper, ContactSql.InsertClientSequence, new SQLiteParameter[]{
                new SQLiteParameter("@seqnum", seqnum),
                new SQLiteParameter("@clientid", clientid)}, true);
        }
        /// <summary>
        /// Group change row for devices below version 10, with no sequence number.
        /// </summary>
        private void DeliCloudGroup9(ContactGroup group)
        {
            string sql = ContactSql.InsertDeleteiCloudGroup;
            SQLiteParameter[] sqlParams = {
				new SQLiteParameter("@groupid", group.Id),
				new SQLiteParameter("@exIdentify", group.ExIdentify),
				new SQLiteParameter("@accountId", group.AccountId)
			};
            SqliteMethods.ExcuteSql(this.addressHelper, sql, sqlParams, true);
        }
        /// <summary>
        /// Applies the same external-identifier and store checks as DeliCloudRecord before picking
        /// the version-specific insert.
        /// </summary>
        private void DeliCloudGroup(ContactGroup group, int seqnum)
        {
            if (!string.IsNullOrEmpty(group.ExIdentify) && group.AccountId != 0)
            {
                if (device.OSVersion.Major >= 10)
                {
                    this.DeliCloudGroup10(group, seqnum);
                }
                else
                {
                    this.DeliCloudGroup9(group);
                }
            }
        }

        /// <summary>
        /// Writes deletion change rows for groups first and then contacts. Each record that
        /// qualifies uses the next sequence number: starting from 100 with two synced groups and
        /// one synced contact gives 101, 102 and 103. seqnum is a by-value copy, so the caller's
        /// variable does not change. The first exception stops the loop, keeps the rows already
        /// written, and returns false.
        /// </summary>
        public bool CleariCloud(List<ContactGroup> grouplist, List<Contact> contactlist, int seqnum)
        {
            bool ret = true;
            try
            {
                if (grouplist != null && grouplist.Count > 0)
                {
                    foreach (ContactGroup group in grouplist)
                    {
                        // The check repeats DeliCloudGroup's own condition so that seqnum advances
                        // only for records that will actually be written.
                        if (!string.IsNullOrEmpty(group.ExIdentify) && group.AccountId != 0)
                        {
                            seqnum++;
                            DeliCloudGroup(group, seqnum);
                        }
                    }
                }
                if (contactlist != null && contactlist.Count > 0)
                {
                    foreach (Contact contact in contactlist)
                    {
                        if (!string.IsNullOrEmpty(contact.ExIdentify) && contact.AccountId != 0)
                        {
                            seqnum++;
                            DeliCloudRecord(contact, seqnum);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ret = false;
                Loger.WriteLine(e, true, "CleariCloud failed: ");
            }

            return ret;
        }
#endregion

#region Convert data
        private ContactGroup ConvertToGroup(DataRow row)
        {
            // The group name comes from the Name column. StoreID is read under its real name
            // because the group queries do not alias it.
            string grouptitle = IOSUtils.SafeGetStr(row, "Name");
            Loger.WriteLine(grouptitle, LogerLevel.Debug);
            ContactGroup group = new ContactGroup(grouptitle);

            group.Id = IOSUtils.SafeGetInt(row, "id");
            group.AccountId = IOSUtils.SafeGetInt(row, "StoreID");
            group.ExIdentify = IOSUtils.SafeGetStr(row, "exIdentify");
            if (device.OSVersion.Major >= 10)
            {
                group.guid = IOSUtils.SafeGetStr(row, "guid");
            }
            return group;
        }

        /// <summary>
        /// Decides an account's kind and display name. A sync tag containing both "http" and
        /// "facebook" wins and returns at once. Otherwise Type 0 is Local, Type 1 is Exchange, and
        /// anything else is parsed from the external identifier. For example, two Exchange stores
        /// named Work become "Work_Exchange" and "Work_Exchange_1".
        /// </summary>
        private ContactAccount ConvertToAccount(DataRow row)
        {
            ContactAccount account = new ContactAccount();
            account.Kind = AccountKind.Unknown;

            account.Id = IOSUtils.SafeGetInt(row, "id");
            Loger.WriteLine(account.Id.ToString(), LogerLevel.Debug);

            string name = IOSUtils.SafeGetStr(row, "Name");
            string exIdentify = IOSUtils.SafeGetStr(row, "exIdentify");

            int type = IOSUtils.SafeGetInt(row, "Type");

            if (!(row["syncTag"] is System.DBNull))
            {
                string tag = row["syncTag"].ToString();
                if (tag.Contains("http") && tag.Contains("facebook"))
                {
                    account.Kind = AccountKind.Facebook;
                    account.Name = GetAccountName("Facebook");
                    return account;
                }
            }

            switch (type)
            {
                case 0:
                    {
                        account.Kind = AccountKind.Local;
                        // Local names bypass GetAccountName, so several local stores all get the
                        // same name "Local". Adding it to the list still makes a later request for
                        // "Local" get numbered.
                        account.Name = "Local";
                        accountNameList.Add(account.Name);
                        break;
                    }
                case 1:
                    {
                        account.Kind = AccountKind.Exchange;
                        account.Name = GetAccountName(name + "_Exchange");
                        break;
                    }

                default:
                    {
                        string email = string.Empty;
                        account.Kind = CutIdentifierStr(exIdentify, ref email);
                        // A parsed e-mail is used as the name as it is, without the uniqueness
                        // check. Without one, the kind name is numbered, for example "Unknown",
                        // "Unknown_1".
                        account.Name = string.IsNullOrEmpty(email) ? GetAccountName(account.Kind.ToString()) : email;
                        break;
                    }

            }

            return account;
        }

        /// <summary>
        /// Only major versions 5, 6 and 7 are parsed. Every other version, including 10 and later,
        /// gives Unknown with an empty e-mail.
        /// </summary>
        private AccountKind CutIdentifierStr(string identifier, ref string email)
        {
            int osVersion = device.OSVersion.Major;
            switch (osVersion)
            {
                case 5:
                    return CutIdentifierStr5x(identifier, ref email);
                case 6:
                case 7:
                    return CutIdentifierStr6x(identifier, ref email);
                default:
                    email = string.Empty;
                    return AccountKind.Unknown;
            }
        }

        private AccountKind CutIdentifierStr6x(string identifier, ref string email)
        {
            AccountKind kind = AccountKind.Unknown;
            email = string.Empty;
            if (identifier.Contains("/carddavhome/"))
            {
                kind = AccountKind.iCloud;
            }
            else
            {
                string[] strList = identifier.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                if (identifier.Contains("carddav/"))
                {
                    string tmpEmailStr = string.Empty;
                    foreach (string s in strList)
                    {
                        if (s.Contains("%40"))
                        {
                            int i = s.IndexOf("%40");
                            int j = s.LastIndexOf(".");
                            // The condition requires at least one character between the marker and
                            // the last dot. A segment failing it still goes on to the %2540 check
                            // and then to the next segment.
                            if (i + 3 < j)
                            {
                                tmpEmailStr = s.Substring(i + 3, j - i - 3);
                                email = s.Replace("%40", "@");
                                break;
                            }
                        }
                        if (s.Contains("%2540"))
                        {
                            int i = s.IndexOf("%2540");
                            int j = s.LastIndexOf(".");
                            if (i + 5 < j)
                            {
                                tmpEmailStr = s.Substring(i + 5, j - i - 5);
                                email = s.Replace("%2540", "@");
                                break;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(tmpEmailStr))
                    {
                        if (tmpEmailStr.ToLower().Contains("gmail"))
                        {
                            kind = AccountKind.Google;
                        }
                        else if (tmpEmailStr.ToLower().Contains("aol"))
                        {
                            kind = AccountKind.Aol;
                        }
                    }
                }
            }

            return kind;
        }

        private AccountKind CutIdentifierStr5x(string identifier, ref string email)
        {
            var kind = AccountKind.Unknown;
            if (identifier.StartsWith("http://") || identifier.StartsWith("https://"))
            {
                var atPos = identifier.IndexOf("@");
                var username = identifier.Substring(0, atPos);
                var server = identifier.Substring(atPos + 1);
                server = server.Substring(0, server.IndexOf("/"));

                var serverItems = server.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in serverItems)
                {
                    if (item.ToLower() == "icloud")
                    {
                        kind = AccountKind.iCloud;
                        break;
                    }
                }

                // clean the prefix
                username = username.Replace("http://", null);
                // Passing null as the replacement removes the scheme prefix entirely.
                username = username.Replace("https://", null);

                var emailServer = string.Empty;

                // %2540 is tested before %40. emailServer keeps everything from the marker onward
                // in lower case, so the checks below search the domain together with the marker
                // text.
                if (username.Contains("%2540"))
                {
                    emailServer = username.Substring(username.IndexOf("%2540")).ToLower();
                    email = username.Replace("%2540", "@");
                }
                else if (username.Contains("%40"))
                {
                    emailServer = username.Substring(username.IndexOf("%40")).ToLower();
                    email = username.Replace("%40", "@");
                }
                else
                {
                    email = string.Empty;
                }

                // An iCloud host is never overridden by the e-mail domain. Otherwise yahoo, aol
                // and gmail are tried in that order.
                if (!string.IsNullOrEmpty(emailServer) && kind != AccountKind.iCloud)
                {
                    if (emailServer.Contains("yahoo"))
                    {
                        kind = AccountKind.Yahoo;
                    }
                    else if (emailServer.Contains("aol"))
                    {
                        kind = AccountKind.Aol;
                    }
                    else if (emailServer.Contains("gmail"))
                    {
                        kind = AccountKind.Google;
                    }
                }

                return kind;
            }
            else
            {
                email = string.Empty;
                return AccountKind.Unknown;
            }
        }

        /// <summary>
        /// Turns a stored label into the form used by the contact model. A wrapped label such as
        /// "_$!&lt;Home&gt;!$_" is unwrapped to "Home". If ContactPropertyLabelList knows that
        /// name, or the name is "Other", the result is the numeric value of its ContactLabelType as
        /// text; otherwise it is the unwrapped name. An empty label becomes the localised "Other",
        /// and custom labels pass through unchanged.
        /// </summary>
        private string SetLabel(string label)
        {
            string tmpLabel = string.Empty;
            // An empty string fails this StartsWith test, so it reaches the IsNullOrEmpty branch
            // below.
            if (label.StartsWith("_$!<") && label.EndsWith(">!$_"))
            {
                string newLabel = label.Replace("_$!<", null);
                newLabel = newLabel.Replace(">!$_", null);
                ContactLabelType contactLabelType = ContactPropertyLabelList.DBGetLabelType(newLabel);
                if (contactLabelType != ContactLabelType.Unknown || newLabel == "Other")
                {
                    tmpLabel = ((int)contactLabelType).ToString();
                }
                else
                {
                    tmpLabel = newLabel;
                }
            }
            else if (string.IsNullOrEmpty(label))
            {
                tmpLabel = ML.GetText(@"INF_Other", @"Other");
            }
            else
            {
                tmpLabel = label;
            }

            return tmpLabel;
        }

        /// <summary>
        /// Loads one property number for the contact into the matching collection. Ring tone values
        /// are appended to RingTone, each followed by "/", so "a" and "b" add "a/b/". A kind
        /// outside the five handled ones throws, which is logged and returns false. Items added
        /// before an exception stay on the contact.
        /// </summary>
        private bool SetNormalProperties(Contact contact, PropertyKind kind)
        {
            bool result = true;
            try
            {
                List<SQLiteParameter> sqlListPara = new List<SQLiteParameter>();
                sqlListPara.Add(new SQLiteParameter("@recordId", contact.Id));
                sqlListPara.Add(new SQLiteParameter("@property", (int)kind));
                DataRowCollection rowCollection = SqliteMethods.GetDatarows(this.addressHelper, ContactSql.GetMultiValues_ABMultiValue, sqlListPara.ToArray());
                if (rowCollection != null)
                {
                    foreach (DataRow row in rowCollection)
                    {
                        var item = ConvertToNormalItem(row);
                        switch (kind)
                        {
                            case PropertyKind.Url:
                                contact.Websites.Add(item);
                                break;
                            case PropertyKind.EmailAddress:
                                contact.Emails.Add(item);
                                break;
                            case PropertyKind.PhoneNumber:
                                contact.PhoneNumbers.Add(item);
                                break;
                            case PropertyKind.RingTone:
                                if (!string.IsNullOrEmpty(item.Value))
                                    contact.RingTone += item.Value + "/";
                                break;
                            case PropertyKind.RelatedName:
                                contact.RelatedContacts.Add(item);
                                break;
                            default:
                                throw new ArgumentException(kind.ToString() + ":SetNormalProperties");
                        }
                    }
                }
            }
            catch (Exception e)
            {

                result = false;
                Loger.WriteLine("SetNormalProperties:" + e.Message + "--" + kind.ToString(), LogerLevel.Error);
            }

            return result;
        }

        /// <summary>
        /// The label goes through SetLabel. UID becomes the item's Id, linking it back to its
        /// ABMultiValue row.
        /// </summary>
        private Contact.ContactNormalProperty ConvertToNormalItem(DataRow row)
        {
            string tmpLabel = IOSUtils.SafeGetStr(row, "label");
            string tmpValue = IOSUtils.SafeGetStr(row, "value");
            Contact.ContactNormalProperty item = new Contact.ContactNormalProperty(SetLabel(tmpLabel), tmpValue);
            item.Id = IOSUtils.SafeGetInt(row, "UID");

            return item;
        }

        /// <summary>
        /// Adds every non-null date multi-value to contact.Dates. Each value is read as a double
        /// and cast to long, which drops any fraction, before IOSUtils.DateTimeFrom2001 converts
        /// it. Errors are logged and the dates already added are kept.
        /// </summary>
        private void SetContactDates(Contact contact)
        {
            try
            {
                List<SQLiteParameter> sqlListPara = new List<SQLiteParameter>();
                sqlListPara.Add(new SQLiteParameter("@recordId", contact.Id));
                sqlListPara.Add(new SQLiteParameter("@property", (int)PropertyKind.Date));

                DataRowCollection rowCollection = SqliteMethods.GetDatarows(this.addressHelper, ContactSql.GetMultiValues_ABMultiValue, sqlListPara.ToArray());

                if (rowCollection != null)
                {
                    foreach (DataRow row in rowCollection)
                    {
                        if (!(row["value"] is System.DBNull))
                        {
                            DateTime date = IOSUtils.DateTimeFrom2001((long)Convert.ToDouble(row["value"]));
                            string tmpLabel = IOSUtils.SafeGetStr(row, "label");
                            var property = new Contact.ContactDateProperty(SetLabel(tmpLabel), date);
                            contact.Dates.Add(property);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, true, "SetContactDates");
            }
        }

        /// <summary>
        /// Records the id of each group the contact belongs to. There is no try here, so a failure
        /// reaches ConvertToContact and then GetContacts' per-row catch, and that contact is
        /// dropped.
        /// </summary>
        private void GetGroupsBymemId(Contact contact)
        {
            var sql = string.Format(ContactSql.GetGroupsByMemberId_ABGroupMembers, contact.Id);
            DataRowCollection rowCollection = SqliteMethods.GetDatarows(this.addressHelper, sql);
            if (rowCollection != null)
            {
                foreach (DataRow row in rowCollection)
                {
                    int groupid = IOSUtils.SafeGetInt(row, "id");
                    var property = new Contact.ContactGroupProperty(contact);
                    property.GroupId = groupid;
                    contact.Groups.Add(property);
                }
            }

        }

        /// <summary>
        /// Loads multi-values that carry sub-entries. For each ABMultiValue UID it fetches the key
        /// and value rows and maps the known keys onto the property; unmatched keys are ignored.
        /// Any other kind throws, which is logged and returns false.
        /// </summary>
        private bool SetAddresses(Contact contact, PropertyKind kind)
        {
            bool result = true;
            try
            {
                List<SQLiteParameter> sqlListPara = new List<SQLiteParameter>();
                sqlListPara.Add(new SQLiteParameter("@recordId", contact.Id));
                sqlListPara.Add(new SQLiteParameter("@property", (int)kind));
                DataRowCollection rowCollection = SqliteMethods.GetDatarows(this.addressHelper, ContactSql.GetMultiValues_ABMultiValue, sqlListPara.ToArray());
                if (rowCollection != null)
                {
                    foreach (DataRow row in rowCollection)
                    {
                        string tmpLabel = IOSUtils.SafeGetStr(row, "label");
                        int id = IOSUtils.SafeGetInt(row, "UID");
                        switch (kind)
                        {
                            case PropertyKind.StreetAddress:
                                {
                                    var property = new Contact.AddressProperty(SetLabel(tmpLabel));
                                    property.Id = id;

                                    string sqlStrPara = string.Format(ContactSql.GetSubPropertiesByUID_ABMultiValueEntry, id);
                                    DataRowCollection rowCollectionSubProperties = SqliteMethods.GetDatarows(this.addressHelper, sqlStrPara);
                                    if (rowCollectionSubProperties != null)
                                    {
                                        foreach (DataRow rowSubProperties in rowCollectionSubProperties)
                                        {
                                            var sublabel = IOSUtils.SafeGetStr(rowSubProperties, "label");
                                            var subvalue = IOSUtils.SafeGetStr(rowSubProperties, "value");
                                            // CountryCode is stored in ExtendedData. The
                                            // comparisons are exact and case-sensitive.
                                            if (sublabel == SubPropertyKind.City.ToString())
                                            {
                                                property.City = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.Country.ToString())
                                            {
                                                property.Country = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.Street.ToString())
                                            {
                                                property.Street = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.ZIP.ToString())
                                            {
                                                property.PostalCode = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.State.ToString())
                                            {
                                                property.Province = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.CountryCode.ToString())
                                            {
                                                property.ExtendedData = subvalue;
                                            }
                                        }
                                    }
                                    contact.Addresses.Add(property);
                                    break;
                                }
                            case PropertyKind.IM:
                                {
                                    string imLabel = SetLabel(tmpLabel);
                                    string tmpValue = IOSUtils.SafeGetStr(row, "value");
                                    // The multi-value's own value is only a starting point: a
                                    // username sub-entry, if present, replaces it.
                                    var property = new Contact.ContactIMProperty(imLabel, tmpValue);
                                    property.Id = id;

                                    string sqlStrPara = string.Format(ContactSql.GetSubPropertiesByUID_ABMultiValueEntry, id);
                                    DataRowCollection rowCollectionSubProperties = SqliteMethods.GetDatarows(this.addressHelper, sqlStrPara);
                                    if (rowCollectionSubProperties != null)
                                    {
                                        foreach (DataRow rowSubProperties in rowCollectionSubProperties)
                                        {
                                            var sublabel = IOSUtils.SafeGetStr(rowSubProperties, "label");
                                            var subvalue = IOSUtils.SafeGetStr(rowSubProperties, "value");
                                            if (sublabel == SubPropertyKind.service.ToString())
                                            {
                                                property.ServiceProvider = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.username.ToString())
                                            {
                                                property.Value = subvalue;
                                            }
                                        }
                                    }
                                    contact.IMAddresses.Add(property);
                                    break;
                                }
                            case PropertyKind.Social:
                                {
                                    // For social profiles the url sub-entry becomes Value and the
                                    // username becomes Name. The top-level value column is not
                                    // read.
                                    var property = new Contact.ContactIMProperty(SetLabel(tmpLabel), string.Empty);
                                    property.Id = id;

                                    string sqlStrPara = string.Format(ContactSql.GetSubPropertiesByUID_ABMultiValueEntry, id);
                                    DataRowCollection rowCollectionSubProperties = SqliteMethods.GetDatarows(this.addressHelper, sqlStrPara);
                                    if (rowCollectionSubProperties != null)
                                    {
                                        foreach (DataRow rowSubProperties in rowCollectionSubProperties)
                                        {
                                            var sublabel = IOSUtils.SafeGetStr(rowSubProperties, "label");
                                            var subvalue = IOSUtils.SafeGetStr(rowSubProperties, "value");
                                            if (sublabel == SubPropertyKind.service.ToString())
                                            {
                                                property.ServiceProvider = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.url.ToString())
                                            {
                                                property.Value = subvalue;
                                            }
                                            else if (sublabel == SubPropertyKind.username.ToString())
                                            {
                                                property.Name = subvalue;
                                            }
                                        }
                                    }
                                    contact.SocialMedias.Add(property);
                                    break;
                                }
                            default:
                                {
                                    throw new ArgumentException("Who can tell me what the hell is this kind of " + kind.ToString());
                                }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = false;
                Loger.WriteLine(e, true, "SelectAddresses:");
            }

            return result;
        }

        /// <summary>
        /// Uses the first non-null thumbnail row. The full-size table is queried only when no such
        /// thumbnail exists. A non-byte value or a query failure is logged and leaves PictureData
        /// unset.
        /// </summary>
        private void GetImageData(Contact contact)
        {
            try
            {
                var sql = string.Format(ContactSql.GetThumbImg, contact.Id);
                List<object> pictures = SqliteMethods.GetObjList(this.imageHelper, sql, "data");

                var notnull = false;
                if (pictures.Count > 0)
                {
                    for (int i = 0; i < pictures.Count; i++)
                    {
                        if (!(pictures[i] is System.DBNull))
                        {
                            notnull = true;
                            contact.PictureData = (byte[])pictures[i];
                            break;
                        }
                    }
                }

                if (!notnull)
                {
                    var getSql = string.Format(ContactSql.GetSrcImg, contact.Id);

                    var getPics = SqliteMethods.GetObjList(this.imageHelper, getSql, "data");
                    if (getPics.Count > 0)
                    {
                        for (int i = 0; i < getPics.Count; i++)
                        {
                            if (!(getPics[i] is System.DBNull))
                            {
                                contact.PictureData = (byte[])getPics[i];
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, true, "获取联系人头像：");
            }
        }

        /// <summary>
        /// Builds a Contact from one person row, then loads its multi-values, groups and picture.
        /// Later loaders are chained on earlier results: nothing after phone numbers loads if that
        /// step fails, and IM, social and image data load only if street addresses succeed. A
        /// partial contact is still returned.
        /// </summary>
        private Contact ConvertToContact(DataRow row)
        {
            Contact item = new Contact(this.manager);

            item.AccountId = IOSUtils.SafeGetInt(row, "accountId");
            // The store id must match an account in allAccounts. Otherwise Find returns null, the
            // next line throws, and GetContacts logs and skips the row.
            ContactAccount account = allAccounts.Find(i => i.Id == item.AccountId);
            item.AccountName = account.Name;
            item.AccountKind = account.Kind;

            // A null creation or modification time becomes DateTime.MinValue. Otherwise the
            // integer value is passed to IOSUtils.DateTimeFrom2001.
            item.CreateTime = row["createTime"] is System.DBNull ? DateTime.MinValue : IOSUtils.DateTimeFrom2001(Convert.ToInt64(row["createTime"]));
            item.FamilyName = IOSUtils.SafeGetStr(row, "Last");
            item.FamilyPronunciation = IOSUtils.SafeGetStr(row, "LastPro");
            item.GivenName = IOSUtils.SafeGetStr(row, "First");
            item.GivenPronunciation = IOSUtils.SafeGetStr(row, "FirstPro");
            item.Id = IOSUtils.SafeGetInt(row, "id");
            item.MiddleName = IOSUtils.SafeGetStr(row, "Middle");
            item.MiddlePronunciation = IOSUtils.SafeGetStr(row, "MiddlePro");
            item.ModifiedTime = row["modifyTime"] is System.DBNull ? System.DateTime.MinValue : IOSUtils.DateTimeFrom2001(Convert.ToInt64(row["modifyTime"]));
            item.Prefix = IOSUtils.SafeGetStr(row, "Prefix");
            item.Suffix = IOSUtils.SafeGetStr(row, "Suffix");
            item.ExIdentify = IOSUtils.SafeGetStr(row, "exIdentify");
            // guid is read only on version 10 and later, matching the column the iOS10 queries
            // add.
            if (device.OSVersion.Major >= 10)
            {
                item.guid = IOSUtils.SafeGetStr(row, "guid");
            }
            string tmpNickname = IOSUtils.SafeGetStr(row, "Nickname");
            if (!string.IsNullOrEmpty(tmpNickname))
            {
                item.NickNames.Add(tmpNickname);
            }

            string tmpNote = IOSUtils.SafeGetStr(row, "note");
            if (!string.IsNullOrEmpty(tmpNote))
            {
                item.Notes.Add(tmpNote);
            }

            // The Birthday column is added with a localised label before SetContactDates appends
            // the ABMultiValue dates, so it comes first in Dates.
            if (!(row["Birthday"] is System.DBNull))
            {
                DateTime birthDay = IOSUtils.DateTimeFrom2001((long)(Convert.ToDouble(row["Birthday"])));
                item.Dates.Add(ML.GetText(@"INF_Birthday", @"Birthday"), birthDay);
                item.Record.hasBirthday = true;
            }

            SetContactDates(item);

            string tmpCompany = IOSUtils.SafeGetStr(row, "org");
            string tmpDepartment = IOSUtils.SafeGetStr(row, "depart");
            string tmpJobtitle = IOSUtils.SafeGetStr(row, "JobTitle");

            // An organisation entry is created only when company, department or job title is
            // non-empty, and it gets the localised "Work" label.
            if (!string.IsNullOrEmpty(tmpCompany) || !string.IsNullOrEmpty(tmpDepartment) || !string.IsNullOrEmpty(tmpJobtitle))
            {
                var org = new Contact.OrganizationProperty(ML.GetText(@"INF_Work", @"Work"), tmpCompany, string.Empty);
                org.Title = tmpJobtitle;
                org.Department = tmpDepartment;
                item.Organizations.Add(org);
            }

            if (SetNormalProperties(item, PropertyKind.PhoneNumber))
            {
                SetNormalProperties(item, PropertyKind.EmailAddress);
                SetNormalProperties(item, PropertyKind.Url);
                SetNormalProperties(item, PropertyKind.RingTone);
                SetNormalProperties(item, PropertyKind.RelatedName);

                GetGroupsBymemId(item);

                if (SetAddresses(item, PropertyKind.StreetAddress))
                {
                    SetAddresses(item, PropertyKind.IM);
                    SetAddresses(item, PropertyKind.Social);

                    GetImageData(item);
                }
            }

            return item;
        }

        /// <summary>
        /// Returns str unchanged the first time and otherwise the lowest free numbered form: with
        /// "Facebook" taken, it returns "Facebook_1", then "Facebook_2". Every returned name is
        /// recorded so later calls stay distinct. The loop ends because the list is finite.
        /// </summary>
        private string GetAccountName(string str)
        {
            if (!accountNameList.Contains(str))
            {
                accountNameList.Add(str);
                return str;
            }
            else
            {
                int i = 1;
                while (true)
                {
                    var numberedName = str + "_" + i.ToString();
                    if (!accountNameList.Contains(numberedName))
                    {
                        accountNameList.Add(numberedName);
                        return numberedName;
                    }
                    i++;
                }
            }
        }
#endregion

        /// <summary>
        /// Provides a scalar SQL function named ab_update_value_from_trigger that takes three
        /// arguments, so SQL run on these databases can call it. It returns args[1], or args[0]
        /// when args[1] is 0. For example, (5, 0, x) gives 5 and (5, 7, x) gives 7. Fewer than
        /// three arguments give 1.
        /// </summary>
        [SQLiteFunction(Name = "ab_update_value_from_trigger", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class ab_update_value_from_trigger : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                var result = 1;
                try
                {
                    // If a conversion throws, result keeps its last value (1 unless a branch
                    // already assigned it), and that value is returned after logging.
                    if (args.Length < 3)
                        result = 1;
                    else if (Convert.ToInt32(args[1]) == 0)
                        result = Convert.ToInt32(args[0]);
                    else
                        result = Convert.ToInt32(args[1]);
                }
                catch (Exception e)
                {
                    Loger.WriteLine("ab_update_value_from_trigger exception is: " + e.Message, LogerLevel.Error);
                }

                // Each call is logged at Error level with its result and argument count.
                Loger.WriteLine(string.Format("ab_update_value_from_trigger is : {0}, arguments is: {1}",
                    result, args.Length), LogerLevel.Error);
                return result;
            }
        }

        /// <summary>
        /// Registers the function class with System.Data.SQLite for connections opened afterwards.
        /// Any registration error, such as repeating it on a later construction, is swallowed.
        /// </summary>
        private void InitRegisterSqlFun()
        {
            try
            {
                SQLiteFunction.RegisterFunction(typeof(ab_update_value_from_trigger));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Exposes the original main database path rather than the working copy.
        /// </summary>
        public string ScanFailedDBPath
        {
            get
            {
                return this.addressPath;
            }
        }
    }
}
