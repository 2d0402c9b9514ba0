/*
 * Edits a working copy of the messages database inside a device backup folder. BeginWrite copies
 * the database file to a "_clear" file and keeps the original's backup hash. The delete and clear
 * methods open that copy through SQLiteHelper and remove rows from the message, chat, attachment
 * and join tables. EndWrite then copies the edited file back and rewrites its backup manifest
 * entry. Removing attachments also deletes the matching file records from the backup manifest
 * through BackupFilesManger. Private readers rebuild threads, messages, addresses and attachments
 * from the same tables, and most SQL choices branch on the OS major version held in devVer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using System.Data.SQLite;
using ZALRELIN.Serialization;
using GALTENEX.Serialization;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization.IOS.COM;
namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Holds the paths, cached device version and counters for one device backup, so one instance
    /// serves a whole edit session. Call BeginWrite first, then any number of delete or clear
    /// calls, then EndWrite. The delete methods check only that the working copy exists, so without
    /// BeginWrite they report failure.
    /// </summary>
    public class MessageDB
    {
        /// <summary>
        /// The device whose backup is being edited; GetAttacheId and GetSmsThreadGroupId read its
        /// OS version directly rather than through devVer.
        /// </summary>
        private SmartDevice iPhonedev;
        /// <summary>
        /// Backup root for this device: the device's BackupDir combined with its UUID. Every other
        /// path and every manifest call is relative to it.
        /// </summary>
        private string Backuppath;
        /// <summary>
        /// Working copy that all SQL runs against. EndWrite copies it over DbSrcPath and then
        /// deletes it.
        /// </summary>
        private string Dbpath;
        /// <summary>
        /// OS major version captured once in the constructor. The checks "&gt; 5" and "&gt;= 6"
        /// pick the same schema, because the value is an integer.
        /// </summary>
        private int devVer;
        /// <summary>
        /// Backup hash of the original database, taken in BeginWrite before the copy. It stays null
        /// when the source file was missing, and EndWrite then does nothing.
        /// </summary>
        private byte[] DbHash;
        /// <summary>
        /// The database file as stored in the backup. BeginWrite reads it and EndWrite overwrites
        /// it.
        /// </summary>
        private string DbSrcPath;
        /// <summary>
        /// Contact list passed to WipeScan.GetContactName when resolving display names. This class
        /// only creates and clears it.
        /// </summary>
        private List<ContactItem> Contactlist;
        /// <summary>
        /// Threads searched by GettheSameGroupidThread for a sibling with the same group_id. This
        /// class only creates and clears it.
        /// </summary>
        private List<SESmsThread> Smsthreadlist;
        /// <summary>
        /// Next group id to hand out when a thread gets none from the database or from an earlier
        /// thread. GetSmsThreadGroupId returns the current value and then increments it.
        /// </summary>
        private int CurMaxGroupId;
        /// <summary>
        /// Backup file name of the messages database, passed as the key when the manifest entry is
        /// rewritten. Its value is used as it stands.
        /// </summary>
        private const string SmsDBName = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        /// <summary>
        /// Derives the source and working-copy paths from the device's backup folder and OS
        /// version, and resets the per-session lists and the group counter.
        /// </summary>
        public MessageDB(SmartDevice dev)
        {
            // Registration runs before any connection is opened, so connections opened later by
            // this class can call the custom SQL functions.
            InitRegisterSqlFun();
            iPhonedev = dev;
            Backuppath = Path.Combine(dev.BackupDir, dev.UUID);
            devVer = dev.OSVersion.Major;
            // At OS major version 10 and above, the file sits in a subfolder named after the first
            // two characters of its name, so both paths get the "3d/" prefix. Below 10, it sits
            // directly under the backup root.
            if (devVer >= 10)
            {
                DbSrcPath = Path.Combine(Backuppath, "3d/3d0d7e5fb2ce288813306e4d4636395e047a3d28");
                // The working copy sits next to the source with a "_clear" suffix, so it is always
                // in the same folder as the file it replaces.
                Dbpath = Path.Combine(Backuppath, "3d/3d0d7e5fb2ce288813306e4d4636395e047a3d28_clear");
            }
            else
            {
                DbSrcPath = Path.Combine(Backuppath, "3d0d7e5fb2ce288813306e4d4636395e047a3d28");
                Dbpath = Path.Combine(Backuppath, "3d0d7e5fb2ce288813306e4d4636395e047a3d28_clear");
            }
            Contactlist = new List<ContactItem>();
            Contactlist.Clear();
            Smsthreadlist = new List<SESmsThread>();
            Smsthreadlist.Clear();
            // Sequential group ids start at 0 for each new instance, so ids are only consistent
            // within one MessageDB.
            CurMaxGroupId = 0;
        }
        /// <summary>
        /// 开始前的准备工作
        /// </summary>
        /// <returns></returns>
        public bool BeginWrite()
        {
            //拷贝短信数据库 计算hash值
            if (File.Exists(DbSrcPath))
            {
                // The hash comes from the untouched source file, before any edit. EndWrite reuses
                // this value when it rewrites the manifest entry.
                DbHash = BackupFilesManger.GetBackupFileHash(DbSrcPath);
                File.Copy(DbSrcPath, Dbpath, true);
            }
            return true;
        }
        /// <summary>
        /// 结束时的处理工作
        /// </summary>
        /// <returns></returns>
        public bool EndWrite()
        {
            //替换默认的短信数据库 修改mbdb的Hash值
            if (File.Exists(Dbpath)
                && DbHash != null)
            {
                // The copy has to come first, so that the file at DbSrcPath matches the working
                // copy that the manifest update is given.
                File.Copy(Dbpath, DbSrcPath, true);
                // The working-copy path is passed here while it still exists; it has the same
                // content as the source after the copy above.
                UpdateMbDbFile(Dbpath, DbHash);
                // The delete happens only after the manifest update, because UpdateMbDbFile still
                // needs the file at Dbpath.
                File.Delete(Dbpath);
            }
            return true;
        }
        /// <summary>
        /// 更新mbdb的短信文件hash值
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="filehash"></param>
        /// <returns></returns>
        private bool UpdateMbDbFile(string filepath, byte[] filehash)
        {
              bool bret = BackupFilesManger.ModifyBackupManifest(Backuppath, SmsDBName, filepath, filehash);
            if (bret == false)
            {
                Loger.WriteLine("DeleteSms ModifyMbdbFileForDB Failed ", LogerLevel.Error);
            }
            return bret;
        }
        /// <summary>
        /// 获得短信会话列表
        /// </summary>
        /// <returns></returns>
        public List<SESmsThread> GetAllSmsThread()
        {
            return null;
        }
        /// <summary>
        /// Deletes the given messages from the working copy and then their attachments, and records
        /// the outcome in progress.SyncResult. Versions above 5 go through DelIOS67Sms, which also
        /// clears the join rows; older versions use DelIOS5Sms. Attachment cleanup runs only when
        /// the row deletion returned true. A missing working copy returns false and sets Failed.
        /// </summary>
        public bool DelSelectSmsItem(List<SESmsItem> items,ISEProgress progress)
        {
            bool bret = false;
            if (File.Exists(Dbpath))
            {
                SQLiteConnection sqlconn = null;
                bret = SQLiteHelper.OpenSQLite(Dbpath, out sqlconn);
                try
                {
                    if (devVer > 5)
                    {
                        // For versions above 5, each message is also removed from
                        // chat_message_join and message_attachment_join, so no join row points at
                        // a deleted message.
                        bret = DelIOS67Sms(sqlconn, items);
                    }
                    else
                    {
                        bret = DelIOS5Sms(sqlconn, items);
                    }
                    if (bret)
                    {
                        //删除附件
                        bret = DelMbdbSmsAttachs(sqlconn, items);
                        if (!bret)
                        {
                            Loger.WriteLine("DelMbdbAttach failed: ", LogerLevel.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the deletes or the attachment step is logged and counts
                    // as failure. The connection is still closed below.
                    Loger.WriteLine("DelSelectSmsItem failed: " + ex.Message, LogerLevel.Error);
                    bret = false;
                }
                // The close sits after the try/catch rather than in a finally, but because the
                // catch swallows the exception, it is reached on both paths.
                SQLiteHelper.CloseSQLite(sqlconn);
            }
            if (bret)
            {
                progress.SyncResult = SESyncResult.Success;
            }
            else
            {
                progress.SyncResult = SESyncResult.Failed;
            }
            return bret;
        }
        /// <summary>
        /// Deletes whole conversations and then the attachments of each thread's smsitems. There is
        /// no try/catch here, so an exception from the SQL helpers reaches the caller and progress
        /// is not updated. The boolean result covers only the thread deletion; the attachment
        /// results are ignored.
        /// </summary>
        public bool DelSelectSmsThread(SESmsThread[] threads,ISEProgress progress)
        {
            bool bret = false;
            if (File.Exists(Dbpath))
            {
                SQLiteConnection sqlconn = null;
                bret = SQLiteHelper.OpenSQLite(Dbpath, out sqlconn);
                if (devVer > 5)
                {
                    bret = DelIOS67SmsThread(sqlconn, threads);
                }
                else
                {
                    bret = DelIOS5SmsThread(sqlconn, threads);
                }
                if(bret)
                {
                      // Each thread's smsitems list must be non-null, because DelMbdbSmsAttachs
                      // enumerates it. Only items whose has_attachments is non-zero are touched.
                      foreach(SESmsThread thread in threads)
                      {
                          DelMbdbSmsAttachs(sqlconn, thread.smsitems);
                      }
                }
                SQLiteHelper.CloseSQLite(sqlconn);
            }
            if (bret)
            {
                progress.SyncResult = SESyncResult.Success;
            }
            else
            {
                progress.SyncResult = SESyncResult.Failed;
            }
            return bret;
        }
        /// <summary>
        /// 清理所有短信和彩信
        /// </summary>
        /// <returns></returns>
        public bool ClearAllSmsThread(ISEProgress progress)
        {
            bool bret = false;
            Loger.WriteLine("Start ClearAllSmsThread", LogerLevel.Error);
            if (File.Exists(Dbpath))
            {
                SQLiteConnection sqlconn = null;
                bret = SQLiteHelper.OpenSQLite(Dbpath, out sqlconn);
                if (bret)
                {
                    //获得要删除的路径
                    string[] delPaths = new string[] { "Library/SMS/Attachments/", "Library/SMS/Parts/", "Library/SMS/Drafts/", "Library/SMS/StickerCache/" };
                    Loger.WriteLine("GetDelPathInMbdb Library/SMS/Attachments", LogerLevel.Error);
                    // The records are gathered before any table is cleared. Their removal from the
                    // manifest happens only when the table clearing succeeds.
                    List<MBFileRecord> delMbRecords = BackupFilesManger.GetDelPathInMbdb(Backuppath, delPaths);
                    Loger.WriteLine("After GetDelPathInMbdb Library/SMS/Attachments", LogerLevel.Error);
                    //删除短信数据库 短信和彩信附近的记录 
                    if (devVer > 5)
                    {
                        Loger.WriteLine("Start ClearIOS6AndIOS7", LogerLevel.Error);
                        bret = ClearIOS6AndIOS7(sqlconn);
                        Loger.WriteLine("End ClearIOS6AndIOS7", LogerLevel.Error);
                    }
                    else
                    {
                        bret = ClearIOS4AndIOS5(sqlconn);
                    }
                    //删除mbdb短信附件的记录
                    if (bret)
                    {
                        Loger.WriteLine("Start DelMbdbFileSection", LogerLevel.Error);
                        // The manifest records are deleted in one call. Its result becomes the
                        // method's result.
                        bret = BackupFilesManger.DelManifestBackupFiles(Backuppath, delMbRecords.ToArray());
                        Loger.WriteLine("End DelMbdbFileSection", LogerLevel.Error);
                    }
                    SQLiteHelper.CloseSQLite(sqlconn);
                }
            }
            if (bret)
            {
                Loger.WriteLine("ClearAllSmsThread success", LogerLevel.Error);
                progress.SyncResult = SESyncResult.Success;
            }
            else
            {
                Loger.WriteLine("ClearAllSmsThread failed!", LogerLevel.Error);
                progress.SyncResult = SESyncResult.Failed;
            }
            return bret;
        }
        /// <summary>
        /// Removes only the given attachments: their attachment rows and their manifest file
        /// records. No messages are touched. Errors are caught, logged and copied into
        /// progress.ErrorText. When the working copy is missing, only ErrorText is set and
        /// SyncResult is left as it was.
        /// </summary>
        public bool DelAttachments(List<Attchment> attachlist,ISEProgress progress)
        {
            bool bret = false;
            if (File.Exists(Dbpath))
            {

                SQLiteConnection sqlconn = null;
                try
                {
                    bret = SQLiteHelper.OpenSQLite(Dbpath, out sqlconn);
                    // The open result is overwritten by the delete result, so the return value
                    // reflects DelMbdbAttaches alone.
                    bret = DelMbdbAttaches(sqlconn, attachlist.ToArray());
                }
                catch (Exception ex)
                {
                    bret = false;
                    progress.ErrorText = ex.Message;
                    Loger.WriteLine("DelAttachments failed: " + ex.Message, LogerLevel.Error);
                }
                finally
                {
                    // CloseSQLite runs in finally, so the connection is released even when opening
                    // or deleting throws.
                    SQLiteHelper.CloseSQLite(sqlconn);
                }
                if (bret)
                {
                    progress.SyncResult = SESyncResult.Success;
                }
                else
                {
                    // On failure this fixed text replaces any exception message that the catch
                    // block stored in ErrorText.
                    progress.ErrorText = "WipeSmsDb failed:";
                    progress.SyncResult = SESyncResult.Failed;
                }
            }
            else
            {
                progress.ErrorText = "Copy sms db failed";
            }

            return bret;
        }
        /// <summary>
        /// Moves the working copy back over the source with IOSUtils.TransFile. Only when that
        /// succeeds does it rewrite the manifest entry with the hash saved in BeginWrite.
        /// </summary>
        private bool WipeSmsDb(ISEProgress progress)
        {
            //拷贝短信数据库到原位置
            bool bret = false;
            bret = IOSUtils.TransFile(Dbpath, DbSrcPath, true);
            if (bret)
            {
                bret = ModifyMbdbSmsDB();
            }
            return bret;
        }

        private bool DelIOS5SmsThread(SQLiteConnection sqlconn, SESmsThread[] threads)
        {
            return true;
        }
        /// <summary>
        /// Removes one conversation on the newer schema. First the attachment rows reachable
        /// through the message joins are deleted, then the messages, then the chat row and its join
        /// rows. The order matters: the first two subqueries find their rows through
        /// chat_message_join, so they must run before that table is emptied. A failure in the first
        /// two steps is logged and skipped. Exceptions in the last three steps reach the caller.
        /// The return value is the result of the final delete.
        /// </summary>
        private bool DelIOS67Thread(SQLiteConnection sqlconn, int chat_id)
        {
            string sqlcmd = string.Empty;
            try
            {
                Loger.WriteLine("DelIOS67Thread del first:" + chat_id.ToString(), LogerLevel.Error);
                // For example, with chat_id 12, every attachment ROWID joined through
                // message_attachment_join to a message that chat_message_join assigns to chat 12
                // is removed.
                sqlcmd = "delete from attachment where ROWID in (select message_attachment_join.attachment_id from message_attachment_join, chat_message_join  where message_attachment_join.[message_id] = chat_message_join.[message_id] and chat_message_join.[chat_id] = " + chat_id.ToString() + ")";
                SQLiteHelper.ExceSQLite(sqlconn, sqlcmd);
                Loger.WriteLine("DelIOS67Thread del second:" + chat_id.ToString(), LogerLevel.Error);
                // This still needs the chat_message_join rows for this chat, which are removed two
                // steps later.
                sqlcmd = "delete from message where ROWID in (select message_id from chat_message_join where chat_id = " + chat_id.ToString() + ")";
                SQLiteHelper.ExceSQLite(sqlconn, sqlcmd);
            }
            catch(Exception ex)
            {
                Loger.WriteLine("Continue DelIOS67Thread, but DelIOS67Thread use quick failed: "+ex.Message, LogerLevel.Error);
            }
            // These statements sit outside the try, so an exception here is not logged by this
            // method and propagates to the caller.
            Loger.WriteLine("DelIOS67Thread del three:" + chat_id.ToString(), LogerLevel.Error);
            sqlcmd = "delete from chat where ROWID = " + chat_id.ToString();
            SQLiteHelper.ExceSQLite(sqlconn, sqlcmd);
            Loger.WriteLine("DelIOS67Thread del four:" + chat_id.ToString(), LogerLevel.Error);
            sqlcmd = "delete from chat_message_join where chat_id = " + chat_id.ToString();
            SQLiteHelper.ExceSQLite(sqlconn, sqlcmd);
            Loger.WriteLine("DelIOS67Thread del five:" + chat_id.ToString(), LogerLevel.Error);
            sqlcmd = "delete from chat_handle_join where chat_id = " + chat_id.ToString();
            return SQLiteHelper.ExceSQLite(sqlconn, sqlcmd);
        }
        /// <summary>
        /// Deletes each thread in turn and stops at the first one whose DelIOS67Thread call returns
        /// false. The sibling-group check that follows each deletion sets the running result but
        /// never stops the loop. An empty array returns true.
        /// </summary>
        private bool DelIOS67SmsThread(SQLiteConnection sqlconn, SESmsThread[] threads)
        {
            bool bret = true;
            foreach (SESmsThread thread in threads)
            {
                Loger.WriteLine("DelIOS67SmsThread thread id is: " + thread.chat_id.ToString(), LogerLevel.Error);
                bret = DelIOS67Thread(sqlconn, thread.chat_id);
                if (!bret)
                {
                    break;
                }
                // The result of the group check replaces the deletion result, so it decides what
                // is returned after the last thread.
                bret=DeltheSameGroupIdThread(sqlconn, thread);
            }
            return bret;
        }
        /// <summary>
        /// After a thread is deleted, this looks in Smsthreadlist for another thread with the same
        /// group_id. When one is found, it counts that thread's rows in chat_message_join. If the
        /// check returns false, DelIOS67Thread runs again for the passed thread's chat id and its
        /// result is returned. With no sibling, it returns true without running any SQL.
        /// </summary>
        private bool DeltheSameGroupIdThread(SQLiteConnection sqlconn, SESmsThread thread)
        {
            bool bret = true;
            SESmsThread sameGroupThread=new SESmsThread();
            if (GettheSameGroupidThread(thread, out sameGroupThread) && sameGroupThread!=null)
            {
                string strsql = "select count(*) from chat_message_join where chat_id = " + sameGroupThread.chat_id.ToString();
                bret = SQLiteHelper.ExsitRecodeinTable(sqlconn, strsql);
                if (!bret)
                {
                    bret = DelIOS67Thread(sqlconn, thread.chat_id);
                }
            }
            return bret;
        }
        /// <summary>
        /// Finds the first thread in Smsthreadlist that has the same group_id but a different
        /// chat_id. It iterates a snapshot taken with ToArray. It returns false and sets the out
        /// value to null when the list is empty or holds no such thread.
        /// </summary>
        private bool GettheSameGroupidThread(SESmsThread thread, out  SESmsThread sameGroupThread)
        {
            bool haveExsitGroupidThread = false;
            sameGroupThread = null;
            if (Smsthreadlist.Count > 0)
            {
                foreach(SESmsThread mthread in Smsthreadlist.ToArray())
                {
                    if (mthread.group_id == thread.group_id && mthread.chat_id != thread.chat_id)
                    {
                        sameGroupThread = mthread;
                        haveExsitGroupidThread = true;
                        break;
                    }
                }
            }
            return haveExsitGroupidThread;
        }
        /// <summary>
        /// Older-schema deletion by message ROWID only, one statement per item. It stops at the
        /// first statement that returns false. An empty list returns true.
        /// </summary>
        private bool DelIOS5Sms(SQLiteConnection sqlconn, List<SESmsItem> items)
        {
            bool ret = true;
            string cmd = string.Empty;
            foreach (SESmsItem item in items)
            {
                cmd = "delete  from message where ROWID = " + item.msg_id;
                ret = SQLiteHelper.ExceSQLite(sqlconn, cmd);
                if (!ret)
                {
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Newer-schema deletion: for each item it removes the message row and its two join rows.
        /// Only the third statement's result decides whether the loop stops and what is returned.
        /// Any exception is logged and yields false.
        /// </summary>
        private bool DelIOS67Sms(SQLiteConnection sqlconn, List<SESmsItem> items)
        {
            bool ret = true;
            string strsql = string.Empty;
            try
            {
                Loger.WriteLine("Start DelIOS67Sms ", LogerLevel.Error);
                foreach (SESmsItem item in items)
                {
                    Loger.WriteLine("Delete message first, group id is :" + item.msg_id.ToString(), LogerLevel.Error);
                    // msg_id is appended as text, so each statement targets exactly one ROWID. The
                    // joins are then cleared using the same id as message_id.
                    strsql = "delete  from message where ROWID = " + item.msg_id;
                    ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                    Loger.WriteLine("Delete message second, group id is :" + item.msg_id.ToString(), LogerLevel.Error);
                    strsql = "delete  from chat_message_join where message_id = " + item.msg_id;
                    ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                    Loger.WriteLine("Delete message third, group id is :" + item.msg_id.ToString(), LogerLevel.Error);
                    strsql = "delete  from message_attachment_join where message_id = " + item.msg_id;
                    ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                    if (!ret)
                    {
                        break;
                    }
                }
                Loger.WriteLine("End DelIOS67Sms ", LogerLevel.Error);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("DelIOS67Sms failed: " + ex.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Empties six older-schema tables in sequence. The returned value comes from the last
        /// statement unless an exception occurs, in which case it is false.
        /// </summary>
        private bool ClearIOS4AndIOS5(SQLiteConnection sqlconn)
        {
            bool ret = true;
            string strsql = string.Empty;
            try
            {
                strsql = "delete from message";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                strsql = "delete from msg_group";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                strsql = "delete from madrid_chat";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                strsql = "delete from group_member";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                strsql = "delete from msg_pieces";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                strsql = "delete from madrid_attachment";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ClearIOS4AndIOS5 failed: " + ex.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Empties the seven newer-schema tables: the entity tables first, then the three join
        /// tables. The return value is the last statement's result, or false when any statement
        /// throws.
        /// </summary>
        private bool ClearIOS6AndIOS7(SQLiteConnection sqlconn)
        {
            Loger.WriteLine("Start ClearIOS6AndIOS7", LogerLevel.Error);
            bool ret = true;
            string strsql = string.Empty;
            try
            {
                Loger.WriteLine("Clear handle table", LogerLevel.Error);
                strsql = "delete from handle";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                Loger.WriteLine("Clear chat table", LogerLevel.Error); 
                strsql = "delete from chat";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                Loger.WriteLine("Clear attachment table", LogerLevel.Error); 
                strsql = "delete from attachment";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                 Loger.WriteLine("Clear message table", LogerLevel.Error); 
                strsql = "delete from message";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                Loger.WriteLine("Clear chat_message_join table", LogerLevel.Error); 
                strsql = "delete from chat_message_join";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                 Loger.WriteLine("Clear chat_handle_join table", LogerLevel.Error); 
                strsql = "delete from chat_handle_join";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                Loger.WriteLine("Clear message_attachment_join table", LogerLevel.Error); 
                strsql = "delete from message_attachment_join";
                ret = SQLiteHelper.ExceSQLite(sqlconn, strsql);
                Loger.WriteLine("End ClearIOS6AndIOS7", LogerLevel.Error);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ClearIOS6AndIOS7 failed: " + ex.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// 获取全部的chatid
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <returns></returns>
        private int[] GetChatIds(SQLiteConnection sqlconn)
        {
            string strsql = string.Empty;
            List<int> chatlist = new List<int>();
            chatlist.Clear();
            try
            {
                if (devVer > 5)
                {
                    strsql = "select chat_id from chat_message_join order by message_id DESC";
                }
                else
                {
                    strsql = "";
                }
                using (SQLiteCommand smscmd = new SQLiteCommand(strsql, sqlconn))
                {
                    using (SQLiteDataReader smsreader = smscmd.ExecuteReader())
                    {
                        while (smsreader.Read())
                        {
                            if (!smsreader.IsDBNull(0))
                            {
                                int chatid = smsreader.GetInt32(0);
                                // Because rows come in descending message_id order, the first
                                // sighting of a chat id is its newest message. Later duplicates
                                // are skipped with a linear IndexOf.
                                if (chatlist.IndexOf(chatid) == -1)
                                {
                                    chatlist.Add(chatid);
                                }
                            }
                        }
                        smsreader.Dispose();
                    }
                    smscmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetChatIds failed: " + ex.Message, LogerLevel.Error);
                chatlist.Clear();
            }
            // This runs even after the catch has cleared the list, so the chat table still
            // supplies ids.
            chatlist = GetOtherchatidfromChatTable(sqlconn,chatlist);
            return chatlist.ToArray();
        }
        /// <summary>
        /// Appends ROWIDs from the chat table that are not already present. After the assignment,
        /// ivList and chatlist are the same list object, so the passed list is changed in place,
        /// and each newly added id is visible to later IndexOf checks.
        /// </summary>
        private List<int> GetOtherchatidfromChatTable(SQLiteConnection sqlconn, List<int> chatlist)
        {
            List<int> ivList = new List<int>();
            ivList.Clear();
            ivList = chatlist;
            using (SQLiteCommand sqlcmd = new SQLiteCommand("select ROWID from chat", sqlconn))
            {
                SQLiteDataReader smsreader = sqlcmd.ExecuteReader();
                while (smsreader.Read())
                {
                    if (!smsreader.IsDBNull(0))
                    {
                        int chatid = smsreader.GetInt32(0);
                        if (chatlist.IndexOf(chatid) < 0)
                        {
                            ivList.Add(chatid);
                        }
                    }
                }
            }
            return ivList;
        }
        /// <summary>
        /// Deletes the attachments of items whose has_attachments is non-zero; their attchments
        /// lists must be non-null. The result comes from the last item that had attachments, and it
        /// is true when there are none.
        /// </summary>
        private bool DelMbdbSmsAttachs(SQLiteConnection sqlconn, List<SESmsItem> items)
        {
            bool bret = true;
            foreach (SESmsItem item in items)
            {
                if (item.has_attachments != 0)
                {
                    bret = DelMbdbAttaches(sqlconn, item.attchments.ToArray());
                }
            }
            return bret;
        }
        /// <summary>
        /// Looks up an attachment ROWID by partial filename match, choosing the attachment table
        /// for versions above 5 and madrid_attachment otherwise. Single quotes are doubled so the
        /// path stays inside the SQL literal: O'Neil.jpg becomes O''Neil.jpg. Exceptions give 0,
        /// which callers read as "not found".
        /// </summary>
        private int GetAttacheId(SQLiteConnection sqlconn, string attachpath)
        {
            int iret = 0;
            string strsql = string.Empty;
            try
            {
                string safepath = (attachpath ?? string.Empty).Replace("'", "''");
                if (iPhonedev.OSVersion.Major > 5)
                {
                    // The % on both sides makes LIKE match the path anywhere in the stored
                    // filename, so a relative path such as "Library/SMS/…" matches a stored value
                    // that carries a longer prefix.
                    strsql = string.Format("select ROWID from attachment where filename like '%{0}%'", safepath);
                }
                else
                {
                    strsql = string.Format("select ROWID from madrid_attachment where filename like '%{0}%'", safepath);
                }
                iret = SQLiteHelper.ExceSQLiteInt(sqlconn, strsql, null);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetAttacheId failed: " + ex, LogerLevel.Error);
                iret = 0;
            }
            return iret;
        }
        /// <summary>
        /// For each attachment, it resolves a missing id by path, deletes the attachment row, and
        /// collects the path. A path is collected when that delete succeeds, or when no id could be
        /// found. The collected paths are then mapped to manifest records and removed from the
        /// backup in one call, whose result is returned. Exceptions for a single attachment are
        /// swallowed so the others continue. With bClean true, no attachment is processed and the
        /// path list stays empty.
        /// </summary>
        private bool DelMbdbAttaches(SQLiteConnection sqlconn, Attchment[] attches,bool bClean=false)
        {
            bool ret = true;
            try
            {
                string cmd = string.Empty;
                List<string> paths = new List<string>();
                foreach (Attchment attrecord in attches)
                {
                    Loger.WriteLine("Delete attch " + attrecord.attchmentName, LogerLevel.Error);
                    try
                    {
                        if (!bClean)
                        {
                            if (attrecord.attchment_id <= 0)
                            {
                                // The resolved id is written back into the Attchment object, so
                                // callers see it afterwards.
                                attrecord.attchment_id = GetAttacheId(sqlconn, attrecord.attchmentPath);
                            }
                            if (attrecord.attchment_id > 0)
                            {
                                cmd = "delete from attachment where ROWID = " + attrecord.attchment_id.ToString();
                                ret = SQLiteHelper.ExceSQLite(sqlconn, cmd);
                                if (ret)
                                {
                                    paths.Add(attrecord.attchmentPath);
                                }
                            }
                            else
                            {
                                // When no row could be found, the backup file is still scheduled
                                // for removal through its path.
                                paths.Add(attrecord.attchmentPath);
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                // Paths are turned into manifest records in one call. An empty list still reaches
                // DelManifestBackupFiles.
                List<MBFileRecord> mbrecord=BackupFilesManger.GetDelPathInMbdb(Backuppath, paths.ToArray());
                //删除mbdb文件
                ret = BackupFilesManger.DelManifestBackupFiles(Backuppath, mbrecord.ToArray());
            }
            catch (Exception ex)
            {
                Loger.WriteLine("DelMbdbAttaches failed: " + ex.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Rewrites the manifest entry using the source path. UpdateMbDbFile passes the
        /// working-copy path instead.
        /// </summary>
        private bool ModifyMbdbSmsDB()
        {
            return BackupFilesManger.ModifyBackupManifest(Backuppath, SmsDBName, DbSrcPath, DbHash);
        }
        /// <summary>
        /// Builds a thread from its chat row. The order of steps matters: service is read before
        /// the modify time and the items, because both depend on it, and addresses are read before
        /// the name, which is built from their contact names. A chat id of 0 returns a fresh
        /// SESmsThread without querying, and GetSmsThreads drops threads whose chat_id is 0.
        /// </summary>
        private SESmsThread GetSmsThreadInfo(SQLiteConnection sqlconn, int chatid)
        {
            SESmsThread smsThead=new SESmsThread();
            if (chatid == 0)
            {
                return smsThead;
            }
            smsThead.chat_id = chatid;
            smsThead.chat_identifier = GetChatIdentifier(sqlconn,chatid);
            smsThead.addresses = GetMorePeoplesThreadAddr(sqlconn, chatid);
            smsThead.service = GetMessageType(sqlconn, chatid);
            smsThead.modifytime = GetSmsThreadModifyTime(sqlconn,chatid,smsThead.service);
            smsThead.smsitems = GetThreadSmsItems(sqlconn, chatid,smsThead.service);
            smsThead.threadname = GetSmsThreadName(smsThead.addresses.ToArray());
            return smsThead;
        }
        /// <summary>
        /// 获得peoid 对应的id
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <param name="chatid"></param>
        /// <returns></returns>
        private string GetChatIdentifier(SQLiteConnection sqlconn, int chatid)
        {
            string strRet = string.Empty;
            try
            {
                if (devVer > 5)
                {
                    using(SQLiteCommand sqlcmd=new SQLiteCommand("select chat_identifier from chat where ROWID = "+chatid.ToString(),sqlconn))
                    {
                        using (SQLiteDataReader handlereader = sqlcmd.ExecuteReader())
                        {
                            while (handlereader.Read())
                            {
                                if (handlereader.IsDBNull(0))
                                {
                                    break;
                                }
                                strRet = handlereader.GetString(0);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetChatIdentifier failed: " + ex.Message, LogerLevel.Error);
            }
            return strRet;
        }
        /// <summary>
        /// 获得所有地址的名称
        /// </summary>
        /// <param name="addres"></param>
        /// <returns></returns>
        private string GetSmsThreadName(PhoneAddress[] addres)
        {
            string threadName = string.Empty;
            for (int i = 0; i < addres.Length; i++)
            {
                threadName += addres[i].contactName;
                if (i != addres.Length - 1)
                {
                    threadName += ",";
                }
            }
            return threadName;
        }
        /// <summary>
        /// 获得短信数据
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <param name="chatid"></param>
        /// <param name="threadtype"></param>
        /// <returns></returns>
        private List<SESmsItem> GetThreadSmsItems(SQLiteConnection sqlconn, int chatid,MessageType threadtype)
        {
            List<SESmsItem> ivList = new List<SESmsItem>();
            string strsql = string.Empty;
            try
            {
                if (devVer > 5)
                {
                    strsql = "select message.ROWID, message.handle_id, message.subject, message.text, message.is_from_me, message.error, message.date, message.cache_has_attachments " +
                    " from chat_message_join, message " +
                    " where chat_message_join.message_id = message.ROWID " +
                    " and chat_message_join.chat_id = " + chatid.ToString(); 
                }
                else
                {
                    strsql = "";
                }
                using (SQLiteCommand smscmd = new SQLiteCommand(strsql, sqlconn))
                {
                    using (SQLiteDataReader smsreader = smscmd.ExecuteReader())
                    {
                        while (smsreader.Read())
                        {
                            if (!smsreader.IsDBNull(0))
                            {
                                // A row is kept when its subject is NULL or its text is present.
                                // Only rows that have a subject but no text are skipped: subject
                                // "x" with text NULL is dropped, while subject NULL with text NULL
                                // is kept.
                                if (smsreader.IsDBNull(2) || !smsreader.IsDBNull(3))
                                {
                                    SESmsItem smsitem = new SESmsItem();
                                    smsitem.chat_id = chatid;
                                    smsitem.service = threadtype;
                                    smsitem.msg_id = smsreader.GetInt32(0);
                                    if (!smsreader.IsDBNull(1))
                                    {
                                        smsitem.handle_id = smsreader.GetInt32(1);
                                        // Each message with a handle runs its own handle query,
                                        // plus a country query inside GetSmsItemAddr.
                                        smsitem.address = GetSmsItemAddr(sqlconn, smsitem.handle_id);
                                    }
                                    if (!smsreader.IsDBNull(2))
                                    {
                                        smsitem.subject = smsreader.GetString(2);
                                    }
                                    if (!smsreader.IsDBNull(3))
                                    {
                                        smsitem.text = smsreader.GetString(3);
                                    }
                                    if (!smsreader.IsDBNull(4))
                                    {
                                        smsitem.is_from_me = smsreader.GetInt32(4);
                                    }
                                    if (!smsreader.IsDBNull(5))
                                    {
                                        smsitem.error = smsreader.GetInt32(5);
                                    }
                                    if (!smsreader.IsDBNull(6))
                                    {
                                        // The raw date is kept in llDate. createtime is converted
                                        // with IOSUtils.DateTimeFrom2001_8, the same converter
                                        // used for iMessage thread times.
                                        Int64 tim = smsreader.GetInt64(6);
                                        smsitem.llDate = tim;
                                        smsitem.createtime = IOSUtils.DateTimeFrom2001_8(tim);
                                    }
                                    //获得附件
                                    if (!smsreader.IsDBNull(7))
                                    {
                                        // Attachments are loaded only when cache_has_attachments
                                        // is non-zero. Otherwise attchments keeps whatever
                                        // SESmsItem sets by default.
                                        smsitem.has_attachments = smsreader.GetInt32(7);
                                        if (smsitem.has_attachments != 0)
                                        {
                                            smsitem.attchments = GetSmsAttchmentInfo(sqlconn, smsitem.msg_id);
                                        }
                                    }
                                    ivList.Add(smsitem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetThreadSmsItems failed: " + ex.Message, LogerLevel.Error);
            }
            return ivList;
        }
        /// <summary>
        /// 获得当个的sms的地址
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <param name="handleid"></param>
        /// <returns></returns>
        private PhoneAddress GetSmsItemAddr(SQLiteConnection sqlconn, int handleid)
        {
            PhoneAddress phoneaddr = new PhoneAddress();
            string strsql = string.Empty;
            if (devVer > 5)
            {
                strsql = "select uncanonicalized_id, id from handle where ROWID = " + handleid.ToString();
            }
            else
            {
                strsql = "";
            }
            using (SQLiteCommand handlecmd = new SQLiteCommand(strsql, sqlconn))
            {
                using (SQLiteDataReader handlereader = handlecmd.ExecuteReader())
                {
                    while (handlereader.Read())
                    {
                        if (!handlereader.IsDBNull(0))
                        {
                            phoneaddr.address = handlereader.GetString(0);
                        }
                        if (string.IsNullOrEmpty(phoneaddr.address))
                        {
                            if (!handlereader.IsDBNull(1))
                            {
                                phoneaddr.address = handlereader.GetString(1); ;
                            }

                        }
                        // The character class holds a non-breaking space and a literal hyphen, the
                        // hyphen being last. For example, "555-0100" becomes "5550100" before the
                        // contact lookup.
                        phoneaddr.address = Regex.Replace(phoneaddr.address, "[\u00A0-]", String.Empty);
                        string contryCode = string.Empty;
                        // The country code comes from the first non-NULL country value in the
                        // whole table, not from this handle's row.
                        contryCode = GetContryFromSQLTable(sqlconn);
                        phoneaddr.contactName = WipeScan.GetContactName(this.Contactlist, contryCode, phoneaddr.address);
                        break;
                    }
                }
            }
            return phoneaddr;
        }
        /// <summary>
        /// 获得短信/彩信类型
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <param name="chatid"></param>
        /// <returns></returns>
        private MessageType GetMessageType(SQLiteConnection sqlconn,int chatid)
        {
            MessageType msgType = MessageType.Sms;
            string strsql = string.Empty;
            try
            {
                if (devVer > 5)
                {
                    strsql = "select service_name from chat where ROWID = " + chatid.ToString();
                }
                else
                {
                    strsql = "";
                }
                using (SQLiteCommand handlecmd = new SQLiteCommand(strsql, sqlconn))
                {
                    using (SQLiteDataReader handlereader = handlecmd.ExecuteReader())
                    {
                        while (handlereader.Read())
                        {
                            if (handlereader.IsDBNull(0))
                            {
                                break;
                            }
                            else
                            {
                                if (handlereader.GetString(0).ToLower().Contains("sms"))
                                {
                                    msgType = MessageType.Sms;
                                    break;
                                }
                                else
                                {
                                    msgType = MessageType.iMessage;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetMessageType failed: " + ex.Message, LogerLevel.Error);
            }
            return msgType;
        }
        /// <summary>
        /// 获得某个群的所有联系人地址
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <param name="chatid"></param>
        /// <returns></returns>
        private List<PhoneAddress> GetMorePeoplesThreadAddr(SQLiteConnection sqlconn, int chatid)
        {
            List<PhoneAddress> addresslist = new List<PhoneAddress>();
            addresslist.Clear();
            string strsql = string.Empty;
            try
            {
                if (devVer > 5)
                {
                    strsql = " select handle.uncanonicalized_id, handle.id " +
                    " from handle, chat_handle_join " +
                    " where  handle.ROWID = chat_handle_join.handle_id " +
                    " and chat_handle_join.chat_id = " + chatid.ToString();
                }
                else
                {
                    strsql = "";
                }
                using (SQLiteCommand handlecmd = new SQLiteCommand(strsql, sqlconn))
                {
                    using (SQLiteDataReader handlereader = handlecmd.ExecuteReader())
                    {
                        while (handlereader.Read())
                        {
                            PhoneAddress phoneaddr = new PhoneAddress();
                            if (!handlereader.IsDBNull(0))
                            {
                                phoneaddr.address = handlereader.GetString(0);
                            }
                            if (string.IsNullOrEmpty(phoneaddr.address))
                            {
                                if (!handlereader.IsDBNull(1))
                                {
                                    phoneaddr.address = handlereader.GetString(1); ;
                                }

                            }
                            // The country query runs once per participant, though its result does
                            // not depend on the participant.
                            string contryCode = string.Empty;
                            contryCode = GetContryFromSQLTable(sqlconn);
                            phoneaddr.contactName = WipeScan.GetContactName(this.Contactlist, contryCode, phoneaddr.address);
                            addresslist.Add(phoneaddr);
                        }
                        handlereader.Dispose();
                    }
                    handlecmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetMorePeoplesThreadAddr failed: " + ex.Message, LogerLevel.Error);
                addresslist.Clear();
            }
            return addresslist;
        }
        /// <summary>
        /// 获得某函数返回值的字符串
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <param name="strsql"></param>
        /// <returns></returns>
        private string GetExceSqlString(SQLiteConnection sqlconn, string strsql)
        {
            string strRet = string.Empty;
            try
            {
                using (SQLiteCommand phnumbercmd = new SQLiteCommand(strsql, sqlconn))
                {
                    using (SQLiteDataReader phmidreader = phnumbercmd.ExecuteReader())
                    {
                        while (phmidreader.Read())
                        {
                            if (!phmidreader.IsDBNull(0))
                            {
                                strRet = phmidreader.GetString(0);
                                break;
                            }
                        }
                        phmidreader.Close();
                    }
                    phnumbercmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetExceSqlString \"" + strsql + "\" failed :" + ex.Message, LogerLevel.Error);
                strRet = string.Empty;
            }
            return strRet;
        }
     
        /// <summary>
        /// 获得country code
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <returns></returns>
        private string GetContryFromSQLTable(SQLiteConnection sqlconn)
        {
            string strsql = string.Empty;
            if (devVer >= 6)
            {
                strsql = "select country from handle";
            }
            else
            {
                strsql = "select country from group_member";
            }
            return GetExceSqlString(sqlconn, strsql);
        }
        /// <summary>
        /// Finds the date of the message with the highest message_id in the chat and converts it
        /// according to the service. iMessage uses DateTimeFrom2001_8. Sms uses DateTimeFrom2001
        /// above version 5 and DateTimeFrom1970 at version 5 and below. No row, a NULL date or an
        /// exception returns default(DateTime).
        /// </summary>
        private DateTime GetSmsThreadModifyTime(SQLiteConnection sqlconn, int chatid,MessageType type)
        {
            DateTime threadModfiyTime=new DateTime();
            string strsql = string.Empty;
            try
            {
                if (devVer > 5)
                {
                    strsql = "select message.date as chat_date " +
                    " from chat_message_join, message " +
                    " where chat_message_join.message_id = message.ROWID " +
                    " and chat_message_join.message_id = " +
                    " (select max(message_id) from chat_message_join where chat_id = " + chatid.ToString() + ")";
                }
                else
                {
                    strsql = "";
                }
                using (SQLiteCommand sqlcmd = new SQLiteCommand(strsql, sqlconn))
                {
                    using (SQLiteDataReader datereader = sqlcmd.ExecuteReader())
                    {
                        while (datereader.Read())
                        {
                            if (datereader.IsDBNull(0))
                            {
                                break;
                            }
                            long tim = datereader.GetInt64(0);
                            if (type == MessageType.iMessage)
                            {
                                threadModfiyTime = IOSUtils.DateTimeFrom2001_8(tim);
                                break;
                            }
                            else
                            {
                                if (devVer <= 5)
                                {
                                    threadModfiyTime = IOSUtils.DateTimeFrom1970(tim);
                                }
                                else
                                {
                                    threadModfiyTime = IOSUtils.DateTimeFrom2001(tim);
                                }
                                break;
                            }
                        }
                        datereader.Dispose();
                    }
                    sqlcmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetSmsThreadModifyTime failed: " + ex.Message, LogerLevel.Error);
            }
            return threadModfiyTime;
        }
        /// <summary>
        /// Lists a message's attachments in ascending ROWID order, with their path, backup file
        /// name, size and display name. Above version 6, transfer_name supplies the name. At
        /// version 6, the name comes from filename through IOSUtils.GetiOSFileName. Below 6, an
        /// empty list is returned without a query.
        /// </summary>
        private List<Attchment> GetSmsAttchmentInfo(SQLiteConnection sqlconn, int msg_id)
        {
            List<Attchment> ivList = new List<Attchment>();
            ivList.Clear();
            string strsql = string.Empty;
            if (devVer > 6)
            {
                strsql = "select attachment.ROWID, attachment.created_date, attachment.filename, attachment.transfer_name" +
                " from attachment, message_attachment_join " +
                " where message_attachment_join.attachment_id = attachment.ROWID " +
                " and message_attachment_join.message_id = " + msg_id.ToString() + " order by attachment.ROWID ASC";
            }
            else if (devVer == 6)
            {
                // The version 6 query selects filename in both the third and the fourth column, so
                // the column positions match the reads below.
                strsql = "select attachment.ROWID, attachment.created_date, attachment.filename, attachment.filename" +
                " from attachment, message_attachment_join " +
                " where message_attachment_join.attachment_id = attachment.ROWID " +
                " and message_attachment_join.message_id = " + msg_id.ToString() + " order by attachment.ROWID ASC";
            }
            else
            {
                return ivList; ;
            }
            using (SQLiteCommand smscmd = new SQLiteCommand(strsql, sqlconn))
            {
                using (SQLiteDataReader smsreader = smscmd.ExecuteReader())
                {
                    while (smsreader.Read())
                    {
                        if (!smsreader.IsDBNull(0))
                        {
                            Attchment attchmentInfo = new Attchment();
                            attchmentInfo.attchment_id = smsreader.GetInt32(0);
                            if (!smsreader.IsDBNull(1))
                            {
                                Int64 tim = smsreader.GetInt64(1);
                                attchmentInfo.createtime = IOSUtils.DateTimeFrom2001_8(tim);
                            }
                            if (!smsreader.IsDBNull(2))
                            {
                                // The stored filename is cut so that it starts at "Library". The
                                // backup file name is then derived from that relative path in
                                // MediaDomain, and its size is read from the backup folder.
                                attchmentInfo.attchmentPath = GetAttchmentNeedPath(smsreader.GetString(2));
                                attchmentInfo.attchmentsBackupName = GetBackupAttchmentName(attchmentInfo.attchmentPath);
                                string filepath = Path.Combine(Backuppath, attchmentInfo.attchmentsBackupName);
                                attchmentInfo.attchmentSize = IOSUtils.GetFileSize(filepath);
                            }
                            if (!smsreader.IsDBNull(3))
                            {
                                if (devVer > 6)
                                {
                                    attchmentInfo.attchmentName = smsreader.GetString(3);
                                }
                                else if (devVer == 6)
                                {
                                    attchmentInfo.attchmentName = IOSUtils.GetiOSFileName(smsreader.GetString(3));
                                }
                            }
                            // When no name came from the row, the name is taken from the relative
                            // path, which may itself be empty.
                            if (string.IsNullOrEmpty(attchmentInfo.attchmentName))
                            {
                                attchmentInfo.attchmentName = IOSUtils.GetiOSFileName(attchmentInfo.attchmentPath);
                            }
                            ivList.Add(attchmentInfo);
                        }
                    }
                }
            }
            return ivList;
        }
        /// <summary>
        /// Returns the part of the path from the first "Library" onward:
        /// "~/Library/SMS/Attachments/ab/IMG.jpg" gives "Library/SMS/Attachments/ab/IMG.jpg". A
        /// path without "Library" gives an empty string.
        /// </summary>
        private string GetAttchmentNeedPath(string strpath)
        {
            string strRet = string.Empty;
            int idex = strpath.IndexOf("Library");
            if (idex >= 0)
            {
                strRet = strpath.Substring(idex);
            }
            return strRet;
        }
        /// <summary>
        /// Maps a device-relative path in MediaDomain to its file name inside the backup through
        /// BackupFilesManger.GetBackupFileName.
        /// </summary>
        private string GetBackupAttchmentName(string devpath)
        {
            return BackupFilesManger.GetBackupFileName("MediaDomain", devpath);
        }
        /// <summary>
        /// 获得所有短信会话
        /// </summary>
        /// <param name="sqlconn"></param>
        /// <returns></returns>
        private List<SESmsThread> GetSmsThreads(SQLiteConnection sqlconn)
        {
            List<SESmsThread> ivlist = new List<SESmsThread>();
            int[] chatids = GetChatIds(sqlconn);
            foreach (int chatid in chatids)
            {
                SESmsThread smsthread = GetSmsThreadInfo(sqlconn, chatid);
                if (smsthread.chat_id != 0)
                {
                    smsthread.group_id = GetSmsThreadGroupId(sqlconn, ivlist, smsthread);
                    ivlist.Add(smsthread);
                }
            }
            return ivlist;
        }
        /// <summary>
        /// At OS major version 8 and above, the group id is a CRC-16 of the chat's group_id text
        /// with its hyphens removed, encoded with Encoding.Default. Below 8, it reuses the group id
        /// of the first earlier thread with an equal chat_identifier. If neither step produces an
        /// id, the thread gets CurMaxGroupId and the counter moves up: with the counter at 1, the
        /// thread gets 1 and the counter becomes 2.
        /// </summary>
        private int GetSmsThreadGroupId(SQLiteConnection sqlconn, List<SESmsThread> threadlist, SESmsThread thread)
        {
            int iret = -1;
            try
            {
                if (iPhonedev.OSVersion.Major >= 8)
                {
                    string strsql = "select group_id from chat where ROWID = " + thread.chat_id;
                    string str = SQLiteHelper.ExceSQLiteStr(sqlconn, strsql, null);
                    // An empty or NULL group_id leaves -1, so the thread falls through to the
                    // sequential counter below.
                    if (!string.IsNullOrEmpty(str))
                    {
                        str = str.Replace("-", "");
                        iret = IOSUtils.GetCrc_16(Encoding.Default.GetBytes(str), str.Length);
                    }
                }
                else if (threadlist.Count > 0)
                {
                    foreach (SESmsThread chatthread in threadlist)
                    {
                        if (chatthread.chat_identifier == thread.chat_identifier)
                        {
                            iret = chatthread.group_id;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetSmsThreadGroupId failed: " + ex.Message, LogerLevel.Error);
            }
            // -1 marks "no id found". Both the version 8 path and the lookup path end here when
            // they produce nothing, as does an exception.
            if (iret == -1)
            {
                iret = CurMaxGroupId;
                CurMaxGroupId++;
            }
            return iret;
        }
        /// <summary>
        /// Wraps GetSmsThreads. Any exception is logged and gives false with an empty list.
        /// </summary>
        private bool ReadIOS67SmsDB(SQLiteConnection sqlconn, out List<SESmsThread> smslist)
        {
            bool bret = true;
            smslist = new List<SESmsThread>();
            smslist.Clear();
            try
            {
                smslist=GetSmsThreads(sqlconn);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ReadIOS67SmsDB failed: " + ex.Message, LogerLevel.Error);
                bret = false;
                smslist.Clear();
            }
            return bret;
        }
        private bool ReadIOS5SmsDB(SQLiteConnection sqlconn, out List<SESmsThread> smslist)
        {
            bool bret = true;
            smslist = new List<SESmsThread>();
            smslist.Clear();
            return bret;
        }
        /// <summary>
        /// 注册自定义的SQLite函数
        /// </summary>
        private void InitRegisterSqlFun()
        {
            try
            {
                SQLiteFunction.RegisterFunction(typeof(read));
                SQLiteFunction.RegisterFunction(typeof(delete_attachment_path));
                SQLiteFunction.RegisterFunction(typeof(before_delete_attachment_path));
            }
            catch { }


        }
        /// <summary>
        /// Builds an NSKeyedArchiver dictionary holding an empty NSMutableArray. $objects holds
        /// "$null", the array object and its class description, in that order. $top.root points to
        /// index 1, and $version is 100000.
        /// </summary>
        private NSDictionary GetAlertPList()
        {
            NSDictionary dicplist = new NSDictionary()
            {
                {"$archiver", "NSKeyedArchiver"},
            };
            //array
            NSArray objarryArray = new NSArray();
            dicplist.Add("$objects", objarryArray);
            NSDictionary arrayObject = new NSDictionary();
            NSDictionary classObject = new NSDictionary();
            NSDictionary clsdatalist = new NSDictionary();
            objarryArray.Add("$null");
            objarryArray.Add(arrayObject);
            arrayObject.Add("$class", clsdatalist);
            // CF$UID values are indexes into $objects. 2 refers to classObject, which becomes the
            // third entry when it is added below, so the order of these Add calls must be kept.
            clsdatalist.Add("CF$UID", 2);
            arrayObject.Add("NS.objects", new NSArray());
            objarryArray.Add(classObject);
            NSArray classNames = new NSArray();
            classObject.Add("$classes", classNames);
            classNames.Add("NSMutableArray");
            classNames.Add("NSArray");
            classNames.Add("NSObject");
            classObject.Add("$classname", "NSMutableArray");
            //top
            NSDictionary topdata = new NSDictionary();
            dicplist.Add("$top", topdata);
            // UID 1 is arrayObject, the second entry of $objects, which makes the empty array the
            // archive root.
            topdata.Add("root", new NSDictionary()
            {
                {"CF$UID", 1},
            });
            //version
            dicplist.Add("$version", 100000);
            return dicplist;
        }
        /// <summary>
        /// Scalar SQL function "read" with one argument. It returns the argument converted to an
        /// integer. A call with no arguments returns 33.
        /// </summary>
        [SQLiteFunction(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class read : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return 33;
                }
                return Convert.ToInt32(args[0]);
            }
        }
        /// <summary>
        /// Scalar SQL function "delete_attachment_path" with one argument. It returns the argument
        /// as a string and deletes no file. A call with no arguments returns an empty string.
        /// </summary>
        [SQLiteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return string.Empty;
                }
                return Convert.ToString(args[0]);
            }
        }
        /// <summary>
        /// Scalar SQL function "before_delete_attachment_path" with two arguments. It returns true
        /// only when the first argument converts to a positive integer and the second has non-empty
        /// text. For example, (5, "a.jpg") gives true, while (0, "a.jpg") and (5, "") give false. A
        /// conversion failure or a null second argument throws inside the try and gives false.
        /// </summary>
        [SQLiteFunction(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class before_delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                bool ret = true;
                if (args.Length < 2)
                {
                    return false;
                }
                try
                {
                    int aid = Convert.ToInt32(args[0]);
                    if (string.IsNullOrEmpty(args[1].ToString()) || aid <= 0)
                    {
                        ret = false;
                    }
                }
                catch
                {
                    ret = false;
                }
                return ret;
            }
        }
    }
}
