/*
 * Reads, deletes and clears notes in the notes database files of a device backup, working on
 * "_copy" files beside the backup's originals. The constructor picks file paths by OS major
 * version, makes the working copies, decides whether the older-format database must also be read,
 * and hashes the originals. Reads and edits go to the copies; EndWrite checks each copy, can copy
 * it back over the original, updates the backup manifest and then deletes the copy. Two schemas
 * are handled: NoteType.Old rows come from the ZNOTE and ZNOTEBODY tables, and NoteType.New rows
 * come from ZICCLOUDSYNCINGOBJECT joined with ZICCLOUDSTATE and ZICNOTEDATA.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using GALTENEX.Common.Data;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Holds the paths, hashes and older-database flag for one device. Every query and delete
    /// depends on the paths the constructor chose, so each instance is tied to the device and OS
    /// version it was built with.
    /// </summary>
    class NoteDB
    {
        /// <summary>
        /// Backup file names of the two note databases, each with a "_copy" sibling that serves as
        /// the working file. The values are used as they stand and also serve as manifest keys.
        /// </summary>
        const string NoteDBName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        const string NoteDBNameCopy = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c_copy";
        const string NoteDBiOS9 = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
        const string NoteDBiOS9Copy = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2_copy";
        /// <summary>
        /// Supplies BackupDir, UUID and OSVersion; the OS version picks the paths, SQL fragments
        /// and delete strategy.
        /// </summary>
        private SmartDevice device;

        //file db
        internal string sqlitePath;
        /// <summary>
        /// Working copy of the main database. All reads and edits go here, never to sqlitePath
        /// directly.
        /// </summary>
        internal string sqliteCopyPath;
        /// <summary>
        /// Hash of the main original taken in the constructor, before any edits, and passed to the
        /// manifest update when the copy is written back.
        /// </summary>
        private byte[] hashDB;
        /// <summary>
        /// Hash of the older-format original; stays null when there is no older path or file, as on
        /// versions below 9.
        /// </summary>
        private byte[] hashDB8;

        //ios9 bUseOldSql
        internal string sqliteOldPath;
        /// <summary>
        /// Working copy of the older-format database; only set when the major version is 9 or
        /// higher.
        /// </summary>
        internal string sqliteOldCopyPath;
        /// <summary>
        /// True when the older-format database still holds notes that must be listed and deleted
        /// alongside the newer one; set once in the constructor.
        /// </summary>
        private bool bNeedUseOldSql;

        //sqlite dir
        private string sqliteDir;

        /// <summary>
        /// SQL text for both schemas. Several members are fragments that only form a valid
        /// statement when concatenated, and some hold {0}/{1} placeholders that must be filled with
        /// string.Format before use.
        /// </summary>
        private class NoteSql
        {
            /// <summary>
            /// Fetches the store value of one older-format note by primary key; FillNoteItem copies
            /// it into NoteItem.iCloudId.
            /// </summary>
            public static string GetDelNeedInfo = "select ZSTORE as store from ZNOTE where  Z_PK = @id ";
            /// <summary>
            /// For one newer-format note, returns its thumbnail attachment identifier plus the
            /// primary key and in-cloud flag of its cloud-state row. Delete later needs these to
            /// choose the cloud or local path and to find attachment files.
            /// </summary>
            public static string GetDelNeedInfoIOS9 = "select a.ZTHUMBNAILATTACHMENTIDENTIFIER as artworkid, b.Z_PK as store, b.ZINCLOUD as isiCloud from ZICCLOUDSYNCINGOBJECT as a, ZICCLOUDSTATE as b where b.Z_PK = a.ZCLOUDSTATE and  a.Z_PK = @id";


            /// <summary>
            /// Lists older-format notes newest first. The LEFT JOIN keeps notes that have no body
            /// row, so their content comes back null. Each stored date plus a fixed offset is read
            /// as Unix-epoch seconds and formatted in local time.
            /// </summary>
            public static string GetNotes =
@"SELECT a.Z_PK as id, b.Z_PK as bodyId, a.ZDELETEDFLAG as isDelete, a.ZSTORE as store, DATETIME(a.ZCREATIONDATE + 978307200, ""unixepoch"", ""localtime"") as creatTime, DATETIME(a.ZMODIFICATIONDATE + 978307200, ""unixepoch"", ""localtime"") as modifyTime, a.ZAUTHOR as author, a.ZSUMMARY as summary, a.ZTITLE as title, b.ZCONTENT as content FROM ZNOTE a LEFT JOIN ZNOTEBODY b ON a.Z_PK = b.ZOWNER  ORDER BY a.ZMODIFICATIONDATE DESC";

            public static string DeleteNote = "DELETE FROM ZNOTE WHERE Z_PK = @id";

            public static string DeleteNoteBody = "DELETE FROM ZNOTEBODY WHERE ZOWNER = @id";

            public static string DeleteNoteAttach = "DELETE FROM ZNOTEATTACHMENT where ZNOTE = @id";

            /// <summary>
            /// The four max-id queries and two updates let DeleteiOS8 lower the Z_PRIMARYKEY
            /// counters after deleting the highest-numbered note or body.
            /// </summary>
            public static string GetNoteMaxId = "SELECT MAX(Z_PK) as maxId FROM ZNOTE";

            public static string GetNoteBodyMaxId = "SELECT MAX(Z_PK) as maxBodyId FROM ZNOTEBODY";

            public static string GetMaxId_PrimaryKey = "SELECT Z_MAX as noteMax FROM Z_PRIMARYKEY WHERE Z_NAME = \"Note\"";

            public static string GetMaxBodyId_PrimaryKey = "SELECT Z_MAX as noteBodyMax FROM Z_PRIMARYKEY WHERE Z_NAME = \"NoteBody\"";

            public static string UpdateId_PrimaryKey = "UPDATE Z_PRIMARYKEY SET Z_MAX = @max WHERE Z_NAME = \"Note\"";

            public static string UpdateBodyId_PrimaryKey = "UPDATE Z_PRIMARYKEY SET Z_MAX = @max WHERE Z_NAME = \"NoteBody\"";

            /// <summary>
            /// Clear1 to Clear3 empty the three older-format note tables without any filter;
            /// CleariOS8 runs them in this order.
            /// </summary>
            public static string Clear1 = "DELETE FROM ZNOTE";

            public static string Clear2 = "DELETE FROM ZNOTEBODY";

            public static string Clear3 = "DELETE FROM ZNOTECHANGE";

            /// <summary>
            /// Column list for newer-format notes. It has no FROM clause, so it must be followed by
            /// GetNotesiOS9From, GetNotesiOS9Where and one of the two ordering tails. GetNotesiOS93
            /// may be inserted before those.
            /// </summary>
            public static string GetNotesiOS9 =
@"select a.Z_PK as id, a.ZNOTEDATA as bodyId, a.ZMARKEDFORDELETION as isDelete, a.ZMEDIA as mediaId, a.ZNOTE as inNoteId, a.ZTHUMBNAILATTACHMENTIDENTIFIER as artworkid, DATETIME(a.ZCREATIONDATE + 978307200, ""unixepoch"", ""localtime"") as creatTime,DATETIME(a.ZMODIFICATIONDATE1 + 978307200, ""unixepoch"", ""localtime"") as modifyTime, a.ZIDENTIFIER as idguid, a.ZFILENAME as filename, a.ZTITLE1 as title,  b.Z_PK as store, b.Z_OPT as operationid, b.ZINCLOUD as isiCloud, c.ZDATA as gzipcontent  ";

            /// <summary>
            /// Extra encryption columns that exist only from version 9.3 on; the leading comma lets
            /// it be appended directly after GetNotesiOS9.
            /// </summary>
            public static string GetNotesiOS93 = ", a.ZISPASSWORDPROTECTED as isEncry,a.ZPASSWORDHINT as password, a.ZCRYPTOINITIALIZATIONVECTOR as iv, a.ZCRYPTOSALT as salt, a.ZCRYPTOTAG as tag, a.ZCRYPTOWRAPPEDKEY as warappedkey ";

            public static string GetNotesiOS9From = " from ZICCLOUDSYNCINGOBJECT as a, ZICCLOUDSTATE as b, ZICNOTEDATA as c ";

            public static string GetNotesiOS9Where = " where b.Z_PK = a.ZCLOUDSTATE and c.Z_PK = a.ZNOTEDATA ";

            /// <summary>
            /// Thumbnail identifiers of rows already marked for deletion; DelNotExsitRecordiOS9
            /// collects these before erasing the rows so the attachment files can be removed from
            /// the backup.
            /// </summary>
            public static string GetNoteiOS9Attachid = @"select ZTHUMBNAILATTACHMENTIDENTIFIER as artworkid from ZICCLOUDSYNCINGOBJECT where ZMARKEDFORDELETION = 1 and artworkid is not null";

            /// <summary>
            /// Identifiers of media rows referenced by rows whose parent note is marked for
            /// deletion; only used when bEraser is set.
            /// </summary>
            public static string GetNoteiOS9Attachid2 = @"select ZIDENTIFIER as artworkid from  ZICCLOUDSYNCINGOBJECT where  Z_PK in  (select ZMEDIA from ZICCLOUDSYNCINGOBJECT where ZNOTE in (select Z_PK from ZICCLOUDSYNCINGOBJECT where ZMARKEDFORDELETION = 1))";

            /// <summary>
            /// Tail that keeps only rows marked for deletion, newest first; used by
            /// GetDeletedNotes.
            /// </summary>
            public static string GetNoteiOS9Deleted = " and a.ZMARKEDFORDELETION = 1 ORDER BY a.ZMODIFICATIONDATE1 DESC ";


            /// <summary>
            /// Tail for the normal listing; it drops rows with a null title, newest first.
            /// </summary>
            public static string GetNoteiOS9Order = " and a.ZTITLE1 is not null ORDER BY a.ZMODIFICATIONDATE1 DESC ";

            /// <summary>
            /// These four lookups return entity numbers from Z_PRIMARYKEY, which fill the {0}/{1}
            /// placeholders of the per-entity join-table names below.
            /// </summary>
            public static string GetSyncId = @"select Z_ENT from Z_PRIMARYKEY where Z_NAME = 'ICCloudSyncingObject'";

            public static string GetAttachId = @"select Z_ENT from Z_PRIMARYKEY where Z_NAME = 'ICAttachment'";

            public static string GetAttachPreviewId = @"select Z_ENT from Z_PRIMARYKEY where Z_NAME = 'ICAttachmentPreviewImage'";

            public static string GetFolderId = @"select Z_ENT from Z_PRIMARYKEY where Z_NAME = 'ICFolder' ";

            public static string GetNoteImage = @"select Z_{0}PREVIEWIMAGES from Z_{0}PREVIEWIMAGES where Z_{1}ATTACHMENTS = @attachid";

            /// <summary>
            /// Used for notes whose cloud state says they are in the cloud. It rewrites the
            /// cloud-state row's Z_OPT and local-version columns to the fixed values shown instead
            /// of deleting the row.
            /// </summary>
            public static string DeleteiCloudNote = @"update ZICCLOUDSTATE set Z_OPT = 5 , ZCURRENTLOCALVERSION = 2 where Z_PK = @cloudstate_id";
            /// <summary>
            /// Matches only cloud-state rows with ZINCLOUD = 0, so running it for a cloud note
            /// changes nothing.
            /// </summary>
            public static string DeleteLocalNote = @"update ZICCLOUDSTATE set Z_OPT = 4 where ZINCLOUD = 0 and Z_PK = @cloudstate_id";

            public static string DeleteiOS9Note = "delete from ZICCLOUDSYNCINGOBJECT where  Z_PK = @id";

            /// <summary>
            /// Used for cloud notes instead of a row delete: it marks the row for deletion and
            /// blanks the snippet and title. A later listing then drops it as deleted, and
            /// EraserDelNote can remove it.
            /// </summary>
            public static string UpdateiOS9Notesync = @"update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION = 1, ZSNIPPET ='', ZTITLE1 = '' where Z_PK = @id";

            /// <summary>
            /// Must run after EraserDelNoteData, because that statement selects its targets through
            /// the same deletion mark this one removes.
            /// </summary>
            public static string EraserDelNote = @"delete from ZICCLOUDSYNCINGOBJECT where ZMARKEDFORDELETION = 1";

            public static string EraserDelNoteData = @"delete from ZICNOTEDATA where ZNOTE in( select Z_PK from ZICCLOUDSYNCINGOBJECT where  ZMARKEDFORDELETION = 1)";

            public static string DeleteiOS9Notedata = "delete from ZICNOTEDATA where ZNOTE = @id";

            /// <summary>
            /// Overwrites a cloud note's data with a single space rather than deleting the data
            /// row.
            /// </summary>
            public static string UpdateiOS9Notedata = @"update ZICNOTEDATA set ZDATA = ' ' where  ZNOTE = @id";

            public static string CleariOS9NoteFolder = @"delete from Z_{0}NOTES";

            public static string CleariOS9PreviewImage = @"delete from Z_{0}PREVIEWIMAGES";

            /// <summary>
            /// Deletes every sync row whose account-sort column is null and keeps the rows that
            /// have a value there.
            /// </summary>
            public static string CleariOS9CloudSync = @"delete from ZICCLOUDSYNCINGOBJECT where  ZACCOUNTNAMEFORACCOUNTLISTSORTING is null";

            public static string CleariOS9Notedata = "delete from ZICNOTEDATA";

            public static string CleariOS9NoteChange = "delete from ZICNOTECHANGE";

            /// <summary>
            /// Counts account rows named iCloud in either case; used with the old copy to decide
            /// whether the older database still matters.
            /// </summary>
            public static string UseSqlType = @"select count(*) from ZACCOUNT where ZNAME = 'iCloud' or ZNAME = 'icloud'";

            /// <summary>
            /// Read from the newer database. IsNeedUseOldSql treats a result of 0 or less as a
            /// migration that has not finished.
            /// </summary>
            public static string HaveMove = @"select ZDIDFINISHMIGRATION  from ZICCLOUDSYNCINGOBJECT where ZNAME = 'iCloud' or ZNAME = 'icloud'";

            public static string UseNoteStore = @"select count(*) from ZICCLOUDSYNCINGOBJECT";

            public static string Usenote = @"select count(*) from ZNOTE";
        }
        /// <summary>
        /// Chooses paths by OS major version. Below 9 only the older-format file is used and
        /// copied. From 9 on, both files are set, and IsNeedUseOldSql copies them and sets the
        /// older-database flag. Originals are hashed last so the hashes describe the files before
        /// any edits.
        /// </summary>
        public NoteDB(SmartDevice device)
        {
            bNeedUseOldSql = false;
            this.device = device;
            // Backup files sit under BackupDir\UUID. Below major version 10 they are directly in
            // that folder; from 10 on they are in a subfolder named by the first two characters of
            // the file name.
            sqliteDir = Path.Combine(device.BackupDir, device.UUID);
            if (device.OSVersion.Major >= 9)
            {
                if (device.OSVersion.Major >= 10)
                {
                    sqlitePath = Path.Combine(sqliteDir, "4f/4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                    sqliteCopyPath = Path.Combine(sqliteDir, "4f/4f98687d8ab0d6d1a371110e6b7300f6e465bef2_copy");

                    sqliteOldPath = Path.Combine(sqliteDir, "ca/ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                    sqliteOldCopyPath = Path.Combine(sqliteDir, "ca/ca3bc056d4da0bbf88b5fb3be254f3b7147e639c_copy");
                }
                else
                {
                    sqlitePath = Path.Combine(sqliteDir, NoteDBiOS9);
                    sqliteCopyPath = Path.Combine(sqliteDir, NoteDBiOS9Copy);

                    sqliteOldPath = Path.Combine(sqliteDir, NoteDBName);
                    sqliteOldCopyPath = Path.Combine(sqliteDir, NoteDBNameCopy);
                }

                
                // IsNeedUseOldSql also creates the "_copy" files as a side effect, so from version
                // 9 on no separate copy step is needed here.
                if (IsNeedUseOldSql())
                {
                    bNeedUseOldSql = true;
                }

            }
            else
            {
                sqlitePath = Path.Combine(sqliteDir, NoteDBName);
                sqliteCopyPath = Path.Combine(sqliteDir, NoteDBNameCopy);

                // If the original is absent no copy is made, and later reads on sqliteCopyPath
                // fail and are logged rather than returning notes.
                if (File.Exists(sqlitePath))
                {
                    File.Copy(sqlitePath, sqliteCopyPath, true);
                }
            }

            // The main original is hashed even below version 9; the older file is only hashed when
            // its path was set and the file exists.
            hashDB = BackupFilesManger.GetBackupFileHash(sqlitePath);
            if (!string.IsNullOrEmpty(sqliteOldPath) && File.Exists(sqliteOldPath))
            {
                hashDB8 = BackupFilesManger.GetBackupFileHash(sqliteOldPath);
            }
        }

        /// <summary>
        /// Starts an edit session by refreshing the working copies from the originals, which
        /// discards any earlier edits still sitting in the copies. Returns false when the main
        /// original is missing or a copy throws. The older copy is refreshed only when the
        /// older-database flag is set.
        /// </summary>
        public bool BeginWrite()
        {
            if (File.Exists(sqlitePath))
            {
                try
                {
                    File.Copy(sqlitePath, sqliteCopyPath, true);
                    if (bNeedUseOldSql && File.Exists(sqliteOldPath))
                    {
                        File.Copy(sqliteOldPath, sqliteOldCopyPath, true);
                    }
                    return true;
                }
                catch (System.Exception e)
                {
                    Loger.WriteLine(e, false, "Copy PhotoDB File");
                }
            }

            return false;
        }

        /// <summary>
        /// Finishes an edit session. Nothing happens unless the main copy exists, and the older
        /// copy is only written back within that case. With needOverwriteSrc false the copies are
        /// just deleted, which throws away the edits.
        /// </summary>
        public void EndWrite(bool needOverwriteSrc)
        {
            if (File.Exists(sqliteCopyPath))
            {
                EndWriteSql(hashDB, sqlitePath, sqliteCopyPath, needOverwriteSrc);

                if (!string.IsNullOrEmpty(sqliteOldCopyPath) && File.Exists(sqliteOldCopyPath))
                {
                    EndWriteSql(hashDB8, sqliteOldPath, sqliteOldCopyPath, needOverwriteSrc);
                }
            }
        }

        /// <summary>
        /// Writes one working copy back. The file is first checked with SQLiteHelper.IsSqliteFile;
        /// only an exception from that check stops the write-back, since its return value is not
        /// used. Then the copy may replace the original, the manifest entry is updated, and the
        /// copy is deleted. If anything throws, the copy is left on disk and only a log line is
        /// written.
        /// </summary>
        private void EndWriteSql(byte[] srchash, string srcpath, string destpath, bool needOverwriteSrc)
        {
            if (File.Exists(destpath))
            {
                try
                {
                    SQLiteHelper.IsSqliteFile(destpath);

                    if (needOverwriteSrc)
                    {
                        Loger.WriteLine("Start copy notedb to src", LogerLevel.Error);
                        File.Copy(destpath, srcpath, true);
                        Loger.WriteLine("End copy notedb to src", LogerLevel.Error);
                        // Uses the hash taken at construction, before the edits, together with the
                        // new file at srcpath.
                        UpdateMbDbFile(srchash, srcpath);

                        if (device.OSVersion.Major < 9)
                        {
                            DeepClean();
                        }
                    }
                    // Runs whether or not the original was overwritten, so the next BeginWrite
                    // must recreate the copy.
                    File.Delete(destpath);
                }
                catch (System.Exception e)
                {
                    Loger.WriteLine(e, false, "Copy PhotoDB File To Src");
                }
            }
        }

        /// <summary>
        /// Builds the newer-format query with the deletion-mark tail and passes needDel = true.
        /// Rows marked for deletion are therefore returned, where GetAllNotes would filter them
        /// out. The rows are read from the main copy.
        /// </summary>
        public List<NoteItem> GetDeletedNotes()
        {
            string delIosNoteSql = NoteSql.GetNotesiOS9;

            if (device.OSVersion >= new Version(9, 3))
            {
                delIosNoteSql = delIosNoteSql + NoteSql.GetNotesiOS93;
            }

            string getDelIosNotesSql = delIosNoteSql + NoteSql.GetNotesiOS9From + NoteSql.GetNotesiOS9Where + NoteSql.GetNoteiOS9Deleted;

            return ReadNotesbySql(NoteType.New, getDelIosNotesSql, null, true, false);
        }

        /// <summary>
        /// From version 9 on, older-format notes are listed first, and only when the flag is set,
        /// followed by newer-format notes; both lists are already sorted newest first. Below 9 only
        /// the older query runs, against the main copy. Rows flagged as deleted are dropped, and a
        /// failed read gives an empty list for that part.
        /// </summary>
        public List<NoteItem> GetAllNotes(ISEProgress progress, bool bProgress = true)
        {
            List<NoteItem> nitems = new List<NoteItem>();

            string noteSql = NoteSql.GetNotes;

            if (device.OSVersion.Major > 8)
            {

                if (bNeedUseOldSql)
                {
                    nitems.AddRange(ReadNotesbySql(NoteType.Old, noteSql, progress, false, bProgress));
                }

                string noteSqlIOS9 = NoteSql.GetNotesiOS9;

                if (device.OSVersion >= new Version(9, 3))
                {
                    noteSqlIOS9 = noteSqlIOS9 + NoteSql.GetNotesiOS93;
                }

                noteSql = noteSqlIOS9 + NoteSql.GetNotesiOS9From + NoteSql.GetNotesiOS9Where + NoteSql.GetNoteiOS9Order;
                nitems.AddRange(ReadNotesbySql(NoteType.New, noteSql, progress, false, bProgress));
            }
            else
            {
                nitems.AddRange(ReadNotesbySql(NoteType.Old, noteSql, progress, false, bProgress));
            }

            return nitems;
        }

        /// <summary>
        /// Completes a note with the fields Delete needs: the store or cloud-state key, and for
        /// newer notes the artwork id and in-cloud flag. The note's SqlType selects both the query
        /// and the database file.
        /// </summary>
        public void FillNoteItem(NoteItem note)
        {
            string strDelSql = string.Empty;

            if (note.SqlType == NoteType.New)
            {
                strDelSql = NoteSql.GetDelNeedInfoIOS9;
            }
            else
            {
                strDelSql = NoteSql.GetDelNeedInfo;
            }

            ReadNoteFillItem(note, strDelSql);
        }


        private void ReadNoteFillItem(NoteItem item, string strsql)
        {
            string curpath = sqliteCopyPath;

            // Older-format notes on version 9 and up come from the older copy only when the flag
            // is set; in every other case the main copy is read.
            if (item.SqlType == NoteType.Old && bNeedUseOldSql && device.OSVersion.Major > 8)
            {
                curpath = sqliteOldCopyPath;
            }

            using (SqliteHelper helper = new SqliteHelper(curpath))
            {
                try
                {
                    DataTable table = helper.ExecuteDataTable(strsql, new SQLiteParameter("@id", item.Id));
                    if (table.Rows.Count > 0)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            try
                            {
                                item.iCloudId = IOSUtils.SafeGetInt(row, "store");

                                if (item.SqlType == NoteType.New)
                                {
                                    item.ArtworkId = IOSUtils.SafeGetStr(row, "artworkid");
                                    item.IniCloud = IOSUtils.SafeGetInt(row, "isiCloud");
                                }
                                // Only the first row that is read without error is used. If
                                // reading a row throws, the loop goes on to the next row.
                                break;
                            }
                            catch (System.Exception e)
                            {
                                Loger.WriteLine(e, false, "ReadNoteFillItem");
                            }
                        }
                    }

                    helper.Close();
                }
                catch (System.Exception e)
                {
                    helper.Close();

                    Loger.WriteLine("GetAllNotes failed: " + e.Message, LogerLevel.Error);
                }
            }
        }

        /// <summary>
        /// Runs one listing query and turns each row into a NoteItem. When needDel is false, notes
        /// whose delete flag is set are skipped. If reading one row fails, that row is logged and
        /// skipped. If the query itself fails, the list is cleared, so the caller never sees a
        /// partial result.
        /// </summary>
        private List<NoteItem> ReadNotesbySql(NoteType type, string strsql, ISEProgress progress, bool needDel, bool bProgress)
        {
            List<NoteItem> nitems = new List<NoteItem>();
            string curdb = sqliteCopyPath;

            if (type == NoteType.Old && bNeedUseOldSql && device.OSVersion.Major > 8)
            {
                curdb = sqliteOldCopyPath;
            }

            using (SqliteHelper helper = new SqliteHelper(curdb))
            {
                try
                {
                    Loger.WriteLine("SQL STR: " + strsql, LogerLevel.Error);
                    DataTable table = helper.ExecuteDataTable(strsql);
                    Loger.WriteLine("SQL STR COUNT: " + table.Rows.Count, LogerLevel.Error);
                    if (table.Rows.Count > 0)
                    {
                        int rowindex = 0;
                        foreach (DataRow row in table.Rows)
                        {
                            try
                            {
                                rowindex++;
                                NoteItem item = ParseNoteItem(row, type);
                                if (item != null)
                                {
                                    if (needDel)
                                    {
                                        nitems.Add(item);
                                    }
                                    else if (!item.Deleted)
                                    {
                                        nitems.Add(item);
                                    }
                                }

                                if (bProgress && progress != null)
                                {
                                    // Reports the percentage of rows processed, counting skipped
                                    // and failed rows too; for example row 3 of 8 gives 3*100/8 =
                                    // 37 in integer division.
                                    progress.OnProgress(rowindex * 100 / table.Rows.Count);
                                }
                            }
                            catch (System.Exception e)
                            {
                                Loger.WriteLine(e, false, "GetNote");
                            }
                        }
                    }

                    helper.Close();
                }
                catch (System.Exception e)
                {
                    nitems.Clear();
                    helper.Close();
                    Loger.WriteLine("GetAllNotes failed: " + e.Message, LogerLevel.Error);
                }
            }

            return nitems;
        }

        /// <summary>
        /// Sends the note to the schema-specific delete according to its SqlType. Callers should
        /// run FillNoteItem first, because the newer path needs IniCloud and iCloudId.
        /// </summary>
        public bool Delete(NoteItem note)
        {
            if (note.SqlType == NoteType.New)
            {
                return DeleteiOS9(note);
            }
            else
            {
                return DeleteiOS8(note.Id);
            }
        }

        /// <summary>
        /// Erases rows that are already flagged or marked as deleted, in both working copies. When
        /// both copies exist, the returned value comes from the main copy only, since the second
        /// call overwrites the first result.
        /// </summary>
        public bool DeleteNoteSqliteDelSignData()
        {
            bool bRet = true;
            if (File.Exists(sqliteOldCopyPath))
            {
                bRet = EraserDelNotes(sqliteOldCopyPath);
            }

            if (File.Exists(sqliteCopyPath))
            {
                bRet = EraserDelNotes(sqliteCopyPath);
            }

            return bRet;
        }

        /// <summary>
        /// When dbpath is already rooted, as both copy paths are when BackupDir is, Path.Combine
        /// returns it unchanged. The older-format file name picks the older eraser; any other name
        /// goes to the newer one.
        /// </summary>
        public bool EraserDelNotes(string dbpath)
        {
            string curdb = Path.Combine(Path.Combine(device.BackupDir, device.UUID), dbpath);

            if (dbpath.Contains(NoteDBName))
            {
                return EraseriOS8(curdb);
            }
            else
            {
                return DelNotExsitRecordiOS9(curdb, true);
            }
        }

        /// <summary>
        /// First deletes the body of each note whose delete flag is set and which has a body, one
        /// statement per note id. Then it deletes all flagged notes, including any without a body.
        /// The connection is closed on every path, even when opening failed.
        /// </summary>
        private bool EraseriOS8(string dbpath)
        {
            bool bRet = true;
            SQLiteConnection conn = null;
            string getnoteid = @"select a.Z_PK as id from ZNOTE as a, ZNOTEBODY as b where a.Z_PK = b.ZOWNER  and a.ZDELETEDFLAG = 1";
            string deletenoteSql = string.Empty;

            try
            {
                bRet = SQLiteHelper.OpenSQLite(dbpath, out conn);

                if (bRet)
                {
                    using (SQLiteCommand getnotecmd = new SQLiteCommand(getnoteid, conn))
                    {
                        using (SQLiteDataReader reader = getnotecmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (!reader.IsDBNull(0))
                                {
                                    deletenoteSql = string.Format("delete from ZNOTEBODY where ZNOTEBODY.ZOWNER = {0}", reader.GetInt32(0));
                                    SQLiteHelper.DeleteSQLite(deletenoteSql, conn);
                                }
                            }
                        }
                    }

                    SQLiteHelper.DeleteSQLite("delete from ZNOTE where ZDELETEDFLAG = 1", conn);
                }
            }
            catch (System.Exception e)
            {
                bRet = false;
                Loger.WriteLine("DeleteSqliteDelData failed: " + e.Message, LogerLevel.Error);
            }

            SQLiteHelper.CloseSQLite(conn);

            return bRet;
        }

        /// <summary>
        /// Removes rows marked for deletion and their note data, then deletes the collected
        /// attachment files from the backup. An empty dbpath means the main copy. Attachment ids
        /// must be read before the deletes, because both attachment queries find their rows through
        /// the deletion mark.
        /// </summary>
        public bool DelNotExsitRecordiOS9(string dbpath = "", bool bEraser = false)
        {
            bool bRes = true;

            if (string.IsNullOrEmpty(dbpath))
            {
                dbpath = sqliteCopyPath;
            }

            using (SqliteHelper helper = new SqliteHelper(dbpath))
            {
                try
                {
                    List<string> attachs = GetiOS9RecordAttachs(helper, bEraser);

                    helper.ExecuteNonQuery(NoteSql.EraserDelNoteData);
                    helper.ExecuteNonQuery(NoteSql.EraserDelNote);
                    // The database is closed before backup files are deleted, so the database file
                    // is not held open while the backup is changed.
                    helper.Close();

                    if (attachs.Count > 0)
                    {
                        DeliOS9NoteAttachs(attachs.ToArray());
                    }
                }
                catch (System.Exception e)
                {
                    Loger.WriteLine("DeleteiOS9 failed: " + e.Message, LogerLevel.Error);
                    bRes = false;
                    helper.Close();
                }
            }

            return bRes;
        }

        /// <summary>
        /// Removes backup files matched by the given identifiers from the backup under
        /// BackupDir\UUID; the result is whatever BackupFilesManger reports.
        /// </summary>
        public bool DeliOS9NoteAttachs(string[] signs)
        {
            return BackupFilesManger.DelFilesInMbdbBySign(Path.Combine(device.BackupDir, device.UUID), signs);
        }

        /// <summary>
        /// Deletes one older-format note together with its body and attachment rows, then lowers
        /// the Z_PRIMARYKEY counters if they now exceed the highest remaining id. For example, with
        /// notes 1 to 12 and Z_MAX 12, deleting note 12 gives MAX(Z_PK) 11, so Z_MAX becomes 11;
        /// deleting note 5 leaves Z_MAX at 12.
        /// </summary>
        private bool DeleteiOS8(int id)
        {
            string curpath = sqliteCopyPath;
            if (device.OSVersion.Major >= 9 && iOS9UseOldSql)
            {
                curpath = sqliteOldCopyPath;
            }

            using (SqliteHelper helper = new SqliteHelper(curpath))
            {
                try
                {
                    SQLiteParameter[] paramter = new SQLiteParameter[] { new SQLiteParameter("@id", id) };
                    SqliteMethods.ExcuteSql(helper, NoteSql.DeleteNote, paramter, true);
                    SqliteMethods.ExcuteSql(helper, NoteSql.DeleteNoteBody, paramter, true);
                    SqliteMethods.ExcuteSql(helper, NoteSql.DeleteNoteAttach, paramter, true);

                    int nMax_Id = SqliteMethods.GetIntValue(helper, NoteSql.GetNoteMaxId, null, "maxId", true);
                    int nMax_Body = SqliteMethods.GetIntValue(helper, NoteSql.GetNoteBodyMaxId, null, "maxBodyId", true);
                    int nNote = SqliteMethods.GetIntValue(helper, NoteSql.GetMaxId_PrimaryKey, null, "noteMax", true);
                    int nNoteBody = SqliteMethods.GetIntValue(helper, NoteSql.GetMaxBodyId_PrimaryKey, null, "noteBodyMax", true);
                    if (nMax_Id < nNote)
                    {
                        paramter = new SQLiteParameter[] { new SQLiteParameter("@max", nMax_Id) };
                        SqliteMethods.ExcuteSql(helper, NoteSql.UpdateId_PrimaryKey, paramter, true);
                    }
                    if (nMax_Body < nNoteBody)
                    {
                        paramter = new SQLiteParameter[] { new SQLiteParameter("@max", nMax_Body) };
                        SqliteMethods.ExcuteSql(helper, NoteSql.UpdateBodyId_PrimaryKey, paramter, true);
                    }

                    helper.Close();

                    return true;
                }
                catch (System.Exception e)
                {
                    helper.Close();
                    Loger.WriteLine(e, false, "DeleteNote1");
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes a newer-format note in the main copy. For any other SqlType it does nothing and
        /// returns true.
        /// </summary>
        private bool DeleteiOS9(NoteItem note)
        {
            bool bRes = true;
            if (note.SqlType == NoteType.New)
            {
                using (SqliteHelper helper = new SqliteHelper(sqliteCopyPath))
                {
                    try
                    {
                        DeleteiOS9NoteItem(helper, note);

                        helper.Close();
                        bRes = true;
                    }
                    catch (System.Exception e)
                    {
                        Loger.WriteLine("DeleteiOS9 failed: " + e.Message, LogerLevel.Error);
                        bRes = false;
                        helper.Close();
                    }
                }
                
            }

            return bRes;
        }

        /// <summary>
        /// Clears the older-format database. First it writes delete commands for every listed note
        /// id through NoteiCloud; if that throws, it returns false before any table is touched.
        /// Then it empties the three note tables and rewrites both Z_PRIMARYKEY counters.
        /// </summary>
        private bool CleariOS8(List<NoteItem> items)
        {
            string curpath = sqliteCopyPath;

            if (device.OSVersion.Major >= 9 && iOS9UseOldSql)
            {
                curpath = sqliteOldCopyPath;
            }

            #region 云删除。写入2条命令
            try
            {
                List<int> delids = new List<int>();
                foreach (var item in items)
                {
                    delids.Add(item.Id);
                }
                Trace.WriteLine("Clear Start删除云端同步Note...");
                // The ids of all passed items are sent, whatever their SqlType.
                OperateriCloudNote(curpath, delids.ToArray());
                Trace.WriteLine("Clear End删除云端同步Note...");
            }
            catch (System.Exception e)
            {
                Loger.WriteLine("NoteDb Clear failed: " + e.Message, LogerLevel.Error);
                return false;
            }
            #endregion

            using (SqliteHelper helper = new SqliteHelper(curpath))
            {
                try
                {
                    helper.ExecuteNonQuery(NoteSql.Clear1);
                    helper.ExecuteNonQuery(NoteSql.Clear2);
                    helper.ExecuteNonQuery(NoteSql.Clear3);
                    // Each parameter is built from a name and a DbType only, with no value given
                    // in this code.
                    SQLiteParameter[] paramter = new SQLiteParameter[] { new SQLiteParameter("@max", DbType.AnsiString) };
                    SqliteMethods.ExcuteSql(helper, NoteSql.UpdateId_PrimaryKey, paramter, true);
                    paramter = new SQLiteParameter[] { new SQLiteParameter("@max", DbType.AnsiString) };
                    SqliteMethods.ExcuteSql(helper, NoteSql.UpdateBodyId_PrimaryKey, paramter, true);
                    helper.Close();

                    return true;
                }
                catch (System.Exception e)
                {
                    helper.Close();
                    Loger.WriteLine(e, false, "Clear Note");
                    return false;
                }
            }
        }

        /// <summary>
        /// Clears the newer-format database. It first erases rows already marked for deletion
        /// together with their attachments. Then it removes sync rows without an account-sort value
        /// and all note data, and deletes each listed newer note. Finally it removes the thumbnail
        /// files of the notes that were not in the cloud.
        /// </summary>
        private bool CleariOS9(List<NoteItem> items)
        {
            bool bRes = true;

            DelNotExsitRecordiOS9(string.Empty, true);

            using (SqliteHelper helper = new SqliteHelper(sqliteCopyPath))
            {
                try
                {
                    helper.ExecuteQuery(NoteSql.CleariOS9CloudSync);
                    helper.ExecuteQuery(NoteSql.CleariOS9Notedata);

                    List<string> attachs = new List<string>();
                    foreach (var item in items)
                    {
                        //只能清除本地磁盘，不能清除云端的附件
                        if (item.SqlType != NoteType.New)
                            continue;

                        // DeleteiOS9NoteItem returns true on every path that does not throw, so
                        // this check passes for each newer note; a throw aborts the whole clear.
                        if (DeleteiOS9NoteItem(helper, item))
                        {
                            if (!string.IsNullOrEmpty(item.ArtworkId)
                            && item.IniCloud != 1)
                            {
                                attachs.Add(item.ArtworkId);
                            }
                        }
                    }
                    helper.Close();

                    DeliOS9NoteAttachs(attachs.ToArray());
                    bRes = true;
                }
                catch (System.Exception e)
                {
                    Loger.WriteLine("CleariOS9 failed: " + e.Message, LogerLevel.Error);
                    helper.Close();
                    bRes = false;
                }
            }

            return bRes;
        }

        /// <summary>
        /// For a cloud note (IniCloud == 1), the row is marked and blanked and its data
        /// overwritten, then the cloud-state row is updated. For any other value the row and its
        /// data are deleted, and the local cloud-state update runs. note.iCloudId must hold the
        /// cloud-state primary key read as "store".
        /// </summary>
        private bool DeleteiOS9NoteItem(SqliteHelper helper, NoteItem note)
        {
            if (note.SqlType == NoteType.New)
            {
                string sql = String.Empty;
                if (note.IniCloud == 1)
                {
                    sql = NoteSql.DeleteiCloudNote;


                    helper.ExecuteNonQuery(NoteSql.UpdateiOS9Notesync, new SQLiteParameter("@id", note.Id));
                    helper.ExecuteNonQuery(NoteSql.UpdateiOS9Notedata, new SQLiteParameter("@id", note.Id));
                }
                else
                {
                    sql = NoteSql.DeleteLocalNote;
                    helper.ExecuteNonQuery(NoteSql.DeleteiOS9Note, new SQLiteParameter("@id", note.Id));
                    helper.ExecuteNonQuery(NoteSql.DeleteiOS9Notedata, new SQLiteParameter("@id", note.Id));
                }

                helper.ExecuteNonQuery(sql, new SQLiteParameter("@cloudstate_id", note.iCloudId));
            }

            return true;
        }

        /// <summary>
        /// Maps one query row to a NoteItem for either schema. A null date becomes the current
        /// time. If mapping throws, null is returned, and ReadNotesbySql then skips the row.
        /// </summary>
        private NoteItem ParseNoteItem(DataRow row, NoteType type)
        {
            try
            {
                NoteItem note = new NoteItem();
                note.SqlType = type;
                note.Id = IOSUtils.SafeGetInt(row, "id");
                note.BodyId = IOSUtils.SafeGetInt(row, "bodyId");
                note.Deleted = IOSUtils.SafeGetInt(row, "isDelete") == 0 ? false : true;
                note.iCloudId = IOSUtils.SafeGetInt(row, "store");

                DateTime createtime = DateTime.Now;
                if (!(row["creatTime"] is DBNull))
                {
                    createtime = Convert.ToDateTime(row["creatTime"]);
                }
                note.CreateTime = createtime;
                DateTime modifytime = DateTime.Now;
                if (!(row["modifyTime"] is DBNull))
                {
                    modifytime = Convert.ToDateTime(row["modifyTime"]);
                }
                note.ModifiedTime = modifytime;

                note.Title = IOSUtils.SafeGetStr(row, "title");

                // Older notes store content as markup. The tags are removed using the author
                // value, and when nothing is left the title is used as content.
                if (type == NoteType.Old)
                {
                    note.Author = IOSUtils.SafeGetStr(row, "author");
                    note.Summary = IOSUtils.SafeGetStr(row, "summary");
                    string content = IOSUtils.SafeGetStr(row, "content");

                    IOSUtils.CutHTMLLables(ref content, note.Author);

                    if (string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(note.Title))
                    {
                        content = note.Title;
                    }
                    note.Content = content;
                }
                else
                {
                    note.IniCloud = IOSUtils.SafeGetInt(row, "isiCloud");
                    note.InNoteId = IOSUtils.SafeGetInt(row, "inNoteId");
                    note.MediaId = IOSUtils.SafeGetInt(row, "mediaId");
                    note.iCloudOperationId = IOSUtils.SafeGetInt(row, "operationid");
                    note.AttachFileName = IOSUtils.SafeGetStr(row, "filename");
                    note.ArtworkId = IOSUtils.SafeGetStr(row, "artworkid");

                    // The encryption columns exist only in the 9.3+ query, so on 9.0 to 9.2
                    // IsEncry keeps its default.
                    if (device.OSVersion >= new Version(9, 3))
                    {
                        note.IsEncry = IOSUtils.SafeGetInt(row, "isEncry") == 1 ? true : false;
                        note.PassWord = IOSUtils.SafeGetStr(row, "password");
                    }

                    byte[] gunzpcontent = IOSUtils.SafeGetBuffer(row, "gzipcontent");

                    // Encrypted note bodies are not decompressed; the title is shown as content
                    // instead.
                    if (note.IsEncry)
                    {
                        note.Content = note.Title;
                    }
                    else
                    {
                        note.Content = UnzipContent(note.BodyId, gunzpcontent);
                    }
                }

                return note;
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("ParseNoteItem" + e.Message);
                Trace.WriteLine(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Decompresses a note's gzip data to a temporary file named after the body id under
        /// BackupDir, then reads the text out of it. Null data, a failed unzip or any exception all
        /// give an empty string.
        /// </summary>
        private string UnzipContent(int dataid, byte[] gzipcontent)
        {
            string notecontent = string.Empty;
            try
            {
                if (gzipcontent != null)
                {
                    bool bres = false;
                    string fileToStore = Path.Combine(device.BackupDir, dataid.ToString());
                    using (MemoryStream stream = new MemoryStream(gzipcontent))
                    {

                        bres = GZipHelper.UnZipStream(stream, fileToStore, null);

                        stream.Close();
                    }

                    if (bres)
                    {
                        notecontent = ReadUnzippedContent(fileToStore);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DeEncryContent failed: " + e.Message, LogerLevel.Error);
                notecontent = string.Empty;
            }
            return notecontent;
        }

        /// <summary>
        /// Reads the whole decompressed file, cuts out the span located by GetContentLen, decodes
        /// it as UTF-8 and then deletes the temporary file, ignoring any delete error. A length of
        /// zero or less gives an empty string.
        /// </summary>
        private string ReadUnzippedContent(string filepath)
        {
            string nodecontent = string.Empty;
            using (FileStream stream = new FileStream(filepath, FileMode.Open))
            {
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                stream.Close();

                int nIndex = 0;
                int nlen = GetContentLen(buffer, out nIndex);
                if (nlen > 0)
                {
                    byte[] textBytes = new byte[nlen];
                    Array.Copy(buffer, nIndex, textBytes, 0, nlen);
                    nodecontent = Encoding.UTF8.GetString(textBytes);
                }
                else
                {
                    nodecontent = string.Empty;
                }
                stream.Close();
            }

            try
            {
                File.Delete(filepath);
            }
            catch { }

            return nodecontent;
        }

        /// <summary>
        /// Finds the text span in the decompressed data. It locates the four-byte tag, moves past
        /// it, and scans forward to the first 0x12 byte. The byte after that gives the length, in
        /// one byte when below 0x80 and otherwise in two. Buffers of 13 bytes or fewer give -1. If
        /// the tag is not found, nTempIndex stays 0, so the length bytes are read from positions 1
        /// and 2.
        /// </summary>
        private int GetContentLen(byte[] byContent, out int nStartIndex)
        {
            int nLen = 0;

            nStartIndex = -1;

            if (byContent != null && byContent.Length > 13)
            {
                byte[] btag = new byte[] { 0x08, 0x00, 0x10, 0x00 };
                int nIndex = IOSUtils.FindIndex(byContent, btag, 0);
                int nTempIndex = 0;
                if (nIndex >= 0)
                {
                    nIndex = nIndex + 4;
                    nTempIndex = nIndex;
                    for (int i = nTempIndex; i < byContent.Length; i++)
                    {
                        if (byContent[i] == 0x12)
                        {
                            break;
                        }
                        else
                        {
                            nTempIndex++;
                        }
                    }
                }

                byte byFirst = byContent[nTempIndex + 1];
                // Worked examples: byFirst 0x2A gives length 42, with text starting two bytes
                // after the 0x12. byFirst 0x85 followed by 0x02 gives nFirst 0 and nSecond 1, so
                // the length is 256 + 5 = 261, starting three bytes after the 0x12.
                if (byFirst >= 0x80)
                {
                    byte bLast = byContent[nTempIndex + 2];
                    int nFirst = bLast % 2;
                    int nSecond = bLast / 2;

                    if (nFirst > 0)
                    {
                        nLen = nSecond * 256 + byFirst;
                    }
                    else
                    {
                        nLen = nSecond * 256 + (byFirst - 0x80);
                    }

                    nStartIndex = nTempIndex + 3;
                }
                else
                {
                    nLen = byFirst;
                    nStartIndex = nTempIndex + 2;
                }
            }
            else
            {
                nLen = -1;
            }


            return nLen;
        }

        /// <summary>
        /// Copies both originals to their "_copy" files and reads four counts. From the older copy
        /// it takes the iCloud account rows and the note rows; from the newer copy it takes the
        /// migration flag and the sync-object rows. Any exception leaves the remaining counts at 0.
        /// </summary>
        private bool IsNeedUseOldSql()
        {
            bool bNeedUse = false;
            if (File.Exists(sqliteOldPath))
            {
                File.Copy(sqliteOldPath, sqliteOldCopyPath, true);
            }

            if (File.Exists(sqliteOldCopyPath) && device.OSVersion.Major > 8)
            {
                int nDidMigrate = 0;
                int nCountAccout = 0;
                int nCountNoteOld = 0;

                int nCountStore = 0;
                try
                {
                    using (SqliteHelper helper = new SqliteHelper(sqliteOldCopyPath))
                    {
                        try
                        {
                            nCountAccout = helper.ExecuteIntScalar(NoteSql.UseSqlType, null);
                            nCountNoteOld = helper.ExecuteIntScalar(NoteSql.Usenote, null);
                        }
                        finally
                        {
                            helper.Close();
                        }
                    }

                    if (File.Exists(sqlitePath))
                    {
                        File.Copy(sqlitePath, sqliteCopyPath, true);
                        using (SqliteHelper helper = new SqliteHelper(sqliteCopyPath))
                        {
                            try
                            {
                                nDidMigrate = helper.ExecuteIntScalar(NoteSql.HaveMove, null);
                                nCountStore = helper.ExecuteIntScalar(NoteSql.UseNoteStore, null);
                            }
                            finally
                            {
                                helper.Close();
                            }
                        }
                    }
                }
                catch { }

                // The older database is used when no migration is recorded and an iCloud account
                // exists, or when old notes exist and the new store is empty. For example, 4 old
                // notes and 0 sync rows return true.
                if ((nDidMigrate <= 0 && nCountAccout > 0) || (nCountNoteOld > 0 && nCountStore <= 0))
                {
                    bNeedUse = true;
                }
            }

            return bNeedUse;
        }

        /// <summary>
        /// Collects thumbnail identifiers of rows marked for deletion, plus with bEraser the media
        /// identifiers under marked notes. Empty values are skipped. Any failure returns an empty
        /// list, so no files are deleted.
        /// </summary>
        private List<string> GetiOS9RecordAttachs(SqliteHelper helper, bool bEraser)
        {
            List<string> records = new List<string>();

            try
            {
                DataTable getAttachs = helper.ExecuteDataTable(NoteSql.GetNoteiOS9Attachid);
                if (getAttachs.Rows.Count > 0)
                {
                    foreach (DataRow row in getAttachs.Rows)
                    {
                        string strguid = IOSUtils.SafeGetStr(row, "artworkid");
                        if (!string.IsNullOrEmpty(strguid))
                        {
                            records.Add(strguid);
                        }
                    }
                }

                if (bEraser)
                {
                    DataTable getAttachs2 = helper.ExecuteDataTable(NoteSql.GetNoteiOS9Attachid2);
                    if (getAttachs2.Rows.Count > 0)
                    {
                        foreach (DataRow row in getAttachs2.Rows)
                        {
                            string strguid = IOSUtils.SafeGetStr(row, "artworkid");
                            if (!string.IsNullOrEmpty(strguid))
                            {
                                records.Add(strguid);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                records.Clear();
                Loger.WriteLine("GetRecordAttachs failed: " + e.Message, LogerLevel.Error);
            }

            return records;
        }

        /// <summary>
        /// Updates the backup manifest entry named by the file name without extension, passing the
        /// rewritten file and the hash from before the edits. A failure is only logged and
        /// returned.
        /// </summary>
        private bool UpdateMbDbFile(byte[] srchash, string srcpath)
        {
            bool bRet = BackupFilesManger.ModifyBackupManifest(sqliteDir, Path.GetFileNameWithoutExtension(srcpath), srcpath, srchash);
            if (!bRet)
            {
                Loger.WriteLine("DeleteNote ModifyMbdbFileForDB Failed ", LogerLevel.Error);
            }

            return bRet;
        }

        private bool DeepClean()
        {
            return true;
        }

        /// <summary>
        /// Builds a NoteiCloud with the current older-database flag and returns whether it created
        /// the delete commands for the given ids in dbpath.
        /// </summary>
        public bool OperateriCloudNote(string dbpath, int[] ids)
        {
            NoteiCloud noticloud = new NoteiCloud(device, bNeedUseOldSql);

            return noticloud.CreateDelNoteiCloudCmd(dbpath, ids);
        }

        /// <summary>
        /// Lists every note without progress, then clears by version. From 9 on, the newer database
        /// is cleared first and the older one only if that succeeded; the older result is not
        /// returned. Below 9 only the older clear runs.
        /// </summary>
        public bool Clear()
        {
            bool bRes = true;
            List<NoteItem> items = GetAllNotes(null, false);

            if (device.OSVersion.Major >= 9)
            {
                bRes = CleariOS9(items);
                if (bRes)
                {
                    CleariOS8(items);
                }
            }
            else
            {
                bRes = CleariOS8(items);
            }

            return bRes;
        }

        /// <summary>
        /// Returns the original main database path, not the working copy.
        /// </summary>
        public string ScanFailedDBPath
        {
            get
            {
                return sqlitePath;
            }
        }

        /// <summary>
        /// Read-only view of the flag set in the constructor; DeleteiOS8 and CleariOS8 use it to
        /// choose the older copy.
        /// </summary>
        public bool iOS9UseOldSql
        {
            get
            {
                return bNeedUseOldSql;
            }
        }
    }
}
