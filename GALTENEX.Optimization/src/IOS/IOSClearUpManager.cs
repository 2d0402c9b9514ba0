/*
 * Holds plain record types for SMS threads, messages, addresses and attachments, and runs delete
 * and clear jobs on a connected iOS device's data. IOSClearUpManager.Delete and ClearAll choose a
 * task by ClearUpType, after first putting a fresh database or file object into the matching
 * internal field. They then pass the task to writeConn.BeginInvoke and return it. The tasks read
 * those fields back through their manager reference when they execute. The SMS tasks bracket their
 * MessageDB changes with BeginWrite and EndWrite and update the cached thread list only after
 * success. SmsAttack separately lists attachment backup names read from a copy of a message
 * database file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    public class PhoneAddress
    {
        #region public field
        /// <summary>
        /// Both fields start as empty strings rather than null.
        /// </summary>
        public string address;
        public string contactName;
        #endregion

        #region constructed
        public PhoneAddress()
        {
            this.address = string.Empty;
            this.contactName = string.Empty;
        }
        #endregion
    }

    public class SESmsThread
    {
        #region public field
        /// <summary>
        /// Numeric ids start at 0 and modifytime at DateTime.MinValue. chat_identifier is not set
        /// in the constructor and stays null until assigned.
        /// </summary>
        public int group_id;
        public int chat_id;
        public string chat_identifier;
        public DateTime modifytime;
        public string threadname;
        public MessageType service;
        /// <summary>
        /// Both lists are created empty, so callers can add to them without null checks.
        /// </summary>
        public List<PhoneAddress> addresses;
        public List<SESmsItem> smsitems;
        #endregion

        #region constructed
        public SESmsThread()
        {
            this.group_id = 0;
            this.chat_id = 0;
            this.modifytime = new DateTime();
            this.threadname = string.Empty;
            this.service = MessageType.Sms;
            this.addresses = new List<PhoneAddress>();
            this.smsitems = new List<SESmsItem>();
        }
        #endregion
    }

    public class ContactItem
    {
        public ContactItem()
        {
            this.ContactName = String.Empty;
            this.ContactPhone = string.Empty;
        }

        public string ContactName;
        public string ContactPhone;
    }

    public class SESmsItem
    {
        #region public field
        public int chat_id;
        public int msg_id;
        public int handle_id;
        /// <summary>
        /// address is a fresh empty PhoneAddress, and llDate is not set and stays 0.
        /// </summary>
        public PhoneAddress address;
        public string subject;
        public string text;
        public DateTime createtime;
        public long llDate;
        public int is_from_me;
        public int error;
        public MessageType service;
        public int has_attachments;
        public List<Attchment> attchments;
        #endregion

        #region constructed
        public SESmsItem()
        {
            this.chat_id = 0;
            this.attchments = new List<Attchment>();
            this.createtime = new DateTime();
            this.has_attachments = 0;
            this.service = MessageType.Sms;
            this.error = 0;
            this.is_from_me = 0;
            this.text = string.Empty;
            this.subject = string.Empty;
            this.address = new PhoneAddress();
            this.msg_id = 0;
            this.handle_id = 0;
        }
        #endregion
    }

    public class Attchment
    {
        public int attchment_id;
        public int msg_id;
        public DateTime createtime;
        public string attchmentPath;
        public string attchmentName;
        public string attchmentsBackupName;
        public long attchmentSize;

        public Attchment()
        {
            // The ids start at -1, unlike the 0 defaults in SESmsItem, and the size starts at 0.
            this.attchment_id = -1;
            this.msg_id = -1;
            this.createtime = new DateTime();
            this.attchmentPath = string.Empty;
            this.attchmentName = string.Empty;
            this.attchmentsBackupName = string.Empty;
            this.attchmentSize = 0;
        }
    }

    class SmsAttack
    {
        /// <summary>
        /// Returns the distinct backup names of the attachments listed in a message database file.
        /// It returns an empty list when the file is missing, the copy is missing or the database
        /// cannot be opened. Query errors are logged, and whatever was collected up to that point
        /// is returned.
        /// </summary>
        public List<string> GetAllAttchment(int verMajor, string DbTmpPath)
        {
            List<string> attchmentList = new List<string>();
            attchmentList.Clear();
            // The query runs on a copy named with a "_tmp" suffix, leaving the given file
            // untouched. The copy is left on disk, and the next call removes it before copying
            // again.
            string sms_tmpdbPath = DbTmpPath + "_tmp";
            if (!File.Exists(DbTmpPath))
                return attchmentList;
            if (File.Exists(sms_tmpdbPath))
            {
                try
                {
                    // A failed delete is ignored. File.Copy without overwrite then throws
                    // IOException because the target still exists, and since the copy sits outside
                    // the try, that exception reaches the caller.
                    File.Delete(sms_tmpdbPath);
                }
                catch
                {
                }
            }
            File.Copy(DbTmpPath, sms_tmpdbPath);
            if (!File.Exists(sms_tmpdbPath))
                return attchmentList;
            System.Data.SQLite.SQLiteConnection conn = null;
            try
            {
                if (SQLiteHelper.OpenSQLite(sms_tmpdbPath, out conn))
                {
                    string sql = string.Empty;
                    // Chooses the attachment table by major version. For example, 6 reads from
                    // attachment, while 5 or lower reads from madrid_attachment.
                    if (verMajor > 5)
                        sql = "select filename from attachment";
                    else
                        sql = "select filename from madrid_attachment";
                    // Declared outside the loop, so a row with a null filename keeps the previous
                    // row's name. The IndexOf check then drops it as a duplicate.
                    string attchmentBackupName = string.Empty;
                    using (System.Data.SQLite.SQLiteCommand cmdquery = new System.Data.SQLite.SQLiteCommand(sql, conn))
                    {
                        using (System.Data.SQLite.SQLiteDataReader reader = cmdquery.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (!reader.IsDBNull(0))
                                {
                                    string strpath = this.GetAttchmentNeedPath(reader.GetString(0));
                                    attchmentBackupName =
                                        this.GetBackupAttchmentName(strpath);
                                }
                                // Empty names are skipped, and IndexOf keeps each name once by
                                // scanning the whole list for every row.
                                if (!string.IsNullOrEmpty(attchmentBackupName) &&
                                    attchmentList.IndexOf(attchmentBackupName) < 0)
                                    attchmentList.Add(attchmentBackupName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetAllAttchment" + ex.Message, LogerLevel.Error);
            }
            SQLiteHelper.CloseSQLite(conn);
            return attchmentList;
        }

        /// <summary>
        /// Cuts the device path at its first "Library". For example,
        /// "/var/mobile/Library/SMS/a.jpg" becomes "Library/SMS/a.jpg", and a path without
        /// "Library" gives an empty string.
        /// </summary>
        private string GetAttchmentNeedPath(string strpath)
        {
            string newpath = string.Empty;
            int index = strpath.IndexOf("Library");
            if (index >= 0)
            {
                newpath = strpath.Substring(index);
            }
            return newpath;
        }

        /// <summary>
        /// The backup file name is computed by BackupFilesManger for the "MediaDomain" domain and
        /// the trimmed path.
        /// </summary>
        private string GetBackupAttchmentName(string devpath)
        {
            return BackupFilesManger.GetBackupFileName("MediaDomain", devpath);
        }
    }

    /// <summary>
    /// Deletes whole threads, attachments or single messages from the manager's MessageDB. The kind
    /// of deletion is decided by the items in the list.
    /// </summary>
    class DeleteSmsOrThreadTask : SEAsyncExecuteTask
    {
        #region private field

        private IOSClearUpManager manager;
        private ICollection deletingList;

        #endregion

        #region constructed

        public DeleteSmsOrThreadTask(IOSClearUpManager manager, ICollection deletingList,
           SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            this.manager = manager;
            this.deletingList = deletingList;
        }
        #endregion

        #region override method

        /// <summary>
        /// A null or empty list completes as Failed without touching the database. If BeginWrite
        /// returns false, nothing is deleted, and syncResult keeps its existing value when
        /// FireComplete runs.
        /// </summary>
        protected override void OnExecute()
        {
            try
            {
                if (deletingList == null || deletingList.Count == 0)
                {
                    this.syncResult = SESyncResult.Failed;
                    this.FireComplete();
                    return;
                }
                if (manager.smsDB.BeginWrite())
                {
                    // Every item is then cast to the concrete class for the chosen kind, so a list
                    // that mixes kinds throws inside the loop and ends as Failed in the catch.
                    int deleteType = GetDeleteType();
                    switch (deleteType)
                    {
                        case 1:
                            {
                                System.Diagnostics.Trace.WriteLine("start Delete smsthread");
                                List<SESmsThread> smsThreadList = new List<SESmsThread>();
                                foreach (ThreadItem item in this.deletingList)
                                {
                                    // All records of every selected ThreadItem are gathered so one
                                    // DelSelectSmsThread call removes them together.
                                    smsThreadList.AddRange(item.RecordList);
                                }
                                if (manager.smsDB.DelSelectSmsThread(smsThreadList.ToArray(), this))
                                {
                                    foreach (ThreadItem item in this.deletingList)
                                    {
                                        // The cached thread list loses the deleted ThreadItems
                                        // only after the database call succeeds, which keeps it in
                                        // step with the device data.
                                        manager.smsThreadList.Remove(item);
                                    }
                                    this.syncResult = SESyncResult.Success;
                                }
                                else
                                {
                                    this.syncResult = SESyncResult.Failed;
                                }
                                System.Diagnostics.Trace.WriteLine("end Delete smsthread");
                            }
                            break;
                        case 2:
                            System.Diagnostics.Trace.WriteLine("start Delete Attach");
                            List<Attchment> attchmentList = new List<Attchment>();
                            foreach (IOSAttachment item in this.deletingList)
                            {
                                // Attachment and message deletions leave smsThreadList unchanged.
                                attchmentList.Add(item.Record);
                            }
                            if (manager.smsDB.DelAttachments(attchmentList, this))
                            {
                                this.syncResult = SESyncResult.Success;
                            }
                            else
                            {
                                this.syncResult = SESyncResult.Failed;
                            }
                            System.Diagnostics.Trace.WriteLine("end Delete Attach");
                            break;
                        case 3:
                            {
                                System.Diagnostics.Trace.WriteLine("start Delete sms");
                                List<SESmsItem> smsItemList = new List<SESmsItem>();
                                foreach (IOSSmsItem item in this.deletingList)
                                {
                                    smsItemList.Add(item.Record);
                                }
                                if (manager.smsDB.DelSelectSmsItem(smsItemList, this))
                                {
                                    this.syncResult = SESyncResult.Success;
                                }
                                else
                                {
                                    this.syncResult = SESyncResult.Failed;
                                }
                                System.Diagnostics.Trace.WriteLine("end Delete sms");
                            }
                            break;
                    }
                    // A failing EndWrite turns an earlier Success into Failed, because the changes
                    // were not committed.
                    if (!manager.smsDB.EndWrite())
                        this.syncResult = SESyncResult.Failed;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Delete sms or attach Exception, " + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                this.syncResult = SESyncResult.Failed;
            }
            System.Diagnostics.Trace.Flush();
            this.FireComplete();
        }

        /// <summary>
        /// Returns 1, 2 or 3 for the first item that implements IThreadItem, IAttachment or
        /// ISmsItem. It falls back to 1, thread deletion, when no item matches.
        /// </summary>
        private int GetDeleteType()
        {
            foreach (var item in deletingList)
            {
                if (item is IThreadItem)
                {
                    return 1;
                }
                else if (item is IAttachment)
                {
                    return 2;
                }
                else if (item is ISmsItem)
                {
                    return 3;
                }
            }

            return 1;
        }

        #endregion
    }

    class ClearSmsThreadTask : SEAsyncExecuteTask
    {
        #region public field
        public IOSClearUpManager manager;
        #endregion

        #region constract
        public ClearSmsThreadTask(IOSClearUpManager manager,
            SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            this.manager = manager;
        }
        #endregion

        #region override method

        /// <summary>
        /// Removes every thread through ClearAllSmsThread. EndWrite is only attempted when the
        /// clear succeeded, and the cached thread list is emptied only when both succeeded. If
        /// BeginWrite returns false, syncResult is not assigned before FireComplete.
        /// </summary>
        protected override void OnExecute()
        {
            bool success = true;
            try
            {
                Loger.WriteLine("start clear sms", LogerLevel.All);
                if (manager.smsDB.BeginWrite())
                {
                    success = manager.smsDB.ClearAllSmsThread(this);
                    if (success)
                        success = manager.smsDB.EndWrite();
                    if (success)
                    {
                        manager.smsThreadList.Clear();
                        this.syncResult = SESyncResult.Success;
                    }
                    else
                    {
                        this.syncResult = SESyncResult.Failed;
                    }
                    Loger.WriteLine("end clear sms", LogerLevel.All);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("clear sms Exception, " + ex, LogerLevel.All);
                this.syncResult = SESyncResult.Failed;
            }

            System.Diagnostics.Trace.Flush();
            this.FireComplete();
        }
        #endregion
    }

    public class IOSClearUpManager : IClearUpManager, IDisposable
    {
        #region private field

        /// <summary>
        /// writeConn is the Synchronizer that every Delete, ClearAll and SavePhotoLibrary task is
        /// passed to. Dispose disposes it and sets it to null.
        /// </summary>
        private SafeIOSDevice device;
        private Synchronizer writeConn;

        /// <summary>
        /// These objects are replaced with fresh instances by each Delete, ClearAll or
        /// SavePhotoLibrary call for their category, and the queued task uses whichever instance
        /// the field holds. Call history has no field here.
        /// </summary>
        internal PhotoDB5 photoDB;
        internal NoteDB noteDB;
        internal ContactDB contactDB;

        internal ContactList contactList;
        internal ContactGroupList groupList;

        internal BrowserHistoryList safariHistoryList;
        internal SafariHistoryFile historyPlist;

        /// <summary>
        /// Cached SMS threads, trimmed by the SMS delete and clear tasks after a successful
        /// database change.
        /// </summary>
        internal ThreadList smsThreadList;
        internal MessageDB smsDB;

        internal ClearUpType totalClearUpType;
        internal WipeSomeCategory totalWipeCategory;

        #endregion

        #region constructed

        public IOSClearUpManager(SafeIOSDevice device, Synchronizer writeConn)
        {
            this.device = device;
            this.writeConn = writeConn;
            this.contactList = new ContactList(this);
            this.groupList = new ContactGroupList(this);
            this.safariHistoryList = new BrowserHistoryList();
            this.smsThreadList = new ThreadList();
            this.totalClearUpType = ClearUpType.None;
        }
        #endregion

        #region public method

        /// <summary>
        /// type must be a single category. A combined flag value such as Photo | Note, or None,
        /// matches no case in InitDeleteTask and throws NotImplementedException before anything is
        /// queued.
        /// </summary>
        public ISEAsyncTask Delete(ClearUpType type, ICollection deletingList,
            SESyncCompletedHandler callback, object userState)
        {
            SEAsyncExecuteTask task = this.InitDeleteTask(type, deletingList, callback, userState);
            this.writeConn.BeginInvoke(task);
            return task;
        }

        public ISEAsyncTask ClearAll(ClearUpType type, SESyncCompletedHandler callback,
            object userState)
        {
            SEAsyncExecuteTask task = this.InitClearTask(type, callback, userState);
            this.writeConn.BeginInvoke(task);
            return task;
        }

        /// <summary>
        /// Restore does not go through writeConn. It hands RestoreiDevice straight to the device's
        /// WipeManager as a partial wipe and returns that task.
        /// </summary>
        public ISEAsyncTask Restore(SESyncCompletedHandler callback, object userState)
        {
            System.Diagnostics.Trace.WriteLine("<SE_ClearupManager> Start Restore");
            return this.device.WipeManager.PartWipe(WipeSomeCategory.RestoreiDevice,
                callback, null, userState, false);
        }

        /// <summary>
        /// A new PhotoDB5 is created for each call and also stored in photoDB, so Dispose can
        /// release the latest one.
        /// </summary>
        public ISEAsyncTask SavePhotoLibrary(IList<string> pathList,
            SESyncCompletedHandler callback, object userState)
        {
            this.photoDB = new PhotoDB5(this.device.BaseDevice);
            SavePhotoLibTask task = new SavePhotoLibTask(this.device.BaseDevice,
                this.photoDB, pathList, callback, userState);
            this.writeConn.BeginInvoke(task);
            return task;
        }
        #endregion

        #region private method
        private SEAsyncExecuteTask InitDeleteTask(ClearUpType type, ICollection deletingList,
            SESyncCompletedHandler callback, object userState)
        {
            SEAsyncExecuteTask task = null;
            switch (type)
            {
                // Each case creates the database or file object before the task, because the task
                // reaches it through this manager.
                case ClearUpType.Photo:
                    photoDB = new PhotoDB5(device.BaseDevice);
                    task = new DeletePhotosTask(this, deletingList, callback, userState);
                    break;
                case ClearUpType.Note:
                    noteDB = new NoteDB(device.BaseDevice);
                    task = new DeleteNotesTask(deletingList, this, callback, userState);
                    break;
                case ClearUpType.Contact:
                    contactDB = new ContactDB(this, device.BaseDevice);
                    task = new DeleteContactsTask(this, device, deletingList, callback, userState);
                    break;
                case ClearUpType.BrowserHistory:
                    historyPlist = new SafariHistoryFile(device.BaseDevice);
                    task = new DeleteBrowserHistoryTask(this, deletingList, callback, userState);
                    break;
                case ClearUpType.SMS:
                    smsDB = new MessageDB(device.BaseDevice);
                    task = new DeleteSmsOrThreadTask(this, deletingList, callback, userState);
                    break;
                case ClearUpType.CallHistory:
                    task = new DeleteCallHistoryTask(device.BaseDevice, deletingList, callback, userState);
                    break;
                // Calendar and Reminder only log, so null is returned, passed to BeginInvoke and
                // returned to the caller. BrowserCache, Cookies and KeyboardRecords, though listed
                // in ClearUpCompatibilities, reach the default branch and throw.
                case ClearUpType.Calendar:
                    Loger.WriteLine("Calendar delete exist not support", LogerLevel.All);
                    break;
                case ClearUpType.Reminder:
                    Loger.WriteLine("Reminder delete exist not support", LogerLevel.All);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return task;
        }

        /// <summary>
        /// Same dispatch as InitDeleteTask, with the same null result for Calendar and Reminder and
        /// the same exception for any other value.
        /// </summary>
        private SEAsyncExecuteTask InitClearTask(ClearUpType type, SESyncCompletedHandler callback,
            object userState)
        {
            SEAsyncExecuteTask task = null;
            switch (type)
            {
                case ClearUpType.Photo:
                    photoDB = new PhotoDB5(device.BaseDevice);
                    task = new ClearPhotosTask(this, callback, userState);
                    break;
                case ClearUpType.Note:
                    noteDB = new NoteDB(device.BaseDevice);
                    task = new ClearNotesTask(this, callback, userState);
                    break;
                case ClearUpType.Contact:
                    contactDB = new ContactDB(this, device.BaseDevice);
                    task = new ClearContactsTask(this, device, callback, userState);
                    break;
                case ClearUpType.BrowserHistory:
                    historyPlist = new SafariHistoryFile(device.BaseDevice);
                    task = new ClearBrowserHistoryTask(this, callback, userState);
                    break;
                case ClearUpType.SMS:
                    smsDB = new MessageDB(device.BaseDevice);
                    task = new ClearSmsThreadTask(this, callback, userState);
                    break;
                case ClearUpType.CallHistory:
                    task = new ClearCallHistoryTask(this, device, callback, userState);
                    break;
                case ClearUpType.Calendar:
                    Loger.WriteLine("Clear Calendar exist not support", LogerLevel.All);
                    break;
                case ClearUpType.Reminder:
                    Loger.WriteLine("Clear Reminder exist not support", LogerLevel.All);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return task;
        }
        #endregion

        #region dispose

        /// <summary>
        /// writeConn and photoDB are disposed. noteDB, contactDB and smsDB are only set to null,
        /// without a Dispose call.
        /// </summary>
        public void Dispose()
        {
            if (this.writeConn != null)
            {
                this.writeConn.Dispose();
                this.writeConn = null;
            }

            if (this.photoDB != null)
            {
                this.photoDB.Dispose();
                this.photoDB = null;
            }

            if (this.noteDB != null)
            {
                this.noteDB = null;
            }

            if (this.contactDB != null)
            {
                this.contactDB = null;
            }

            if (this.smsDB != null)
            {
                this.smsDB = null;
            }

            if (this.photoDB != null)
            {
                this.photoDB.Dispose();
                this.photoDB = null;
            }

        }

        #endregion

        #region wiper report
        /// <summary>
        /// Stores the overall type and category. TotalType exposes the stored type.
        /// </summary>
        public void ReportWipeType(ClearUpType totalType, WipeSomeCategory totalCategory)
        {
            totalClearUpType = totalType;
            totalWipeCategory = totalCategory;
        }

        /// <summary>
        /// Records a database path only if the file exists and the path is not already listed.
        /// </summary>
        public void AddExceptionDB(string dbPath)
        {
            if (File.Exists(dbPath) && !failureDBList.Contains(dbPath))
                failureDBList.Add(dbPath);
        }

        #endregion

        #region public property
        private List<string> failureDBList = new List<string>();
        public string[] FailureDBArray
        {
            // ToArray returns a new array each time, so callers cannot change the internal list
            // through it.
            get { return failureDBList.ToArray(); }
        }

        public SafeIOSDevice DevManger
        {
            get { return device; }
        }

        public ClearUpType TotalType
        {
            get { return totalClearUpType; }
        }

        public Synchronizer WriteConn
        {
            get
            {
                return this.writeConn;
            }
        }

        public ClearUpType ClearUpCompatibilities
        {
            get
            {
                // Every device gets the base set of categories. An iPhone always adds CallHistory.
                // Other devices add it only when the OS major version is 7 or higher: for example,
                // "6.1.3" gives Major 6 and no CallHistory. A string Version cannot parse, such as
                // a single number, throws.
                string deviceClass = device.BaseDevice.DeviceClass.ToLower();
                ClearUpType curCompatibilities = ClearUpType.BrowserHistory |
                    ClearUpType.Contact | ClearUpType.SMS | ClearUpType.Note |
                    ClearUpType.Photo | ClearUpType.BrowserCache | ClearUpType.Cookies |
                    ClearUpType.KeyboardRecords;

                if (deviceClass == "iphone")
                {
                    return curCompatibilities | ClearUpType.CallHistory;
                }
                else
                {
                    Version osVersion = new Version(this.device.OSVersion);
                    if (osVersion.Major >= 7)
                        return curCompatibilities | ClearUpType.CallHistory;
                    else
                        return curCompatibilities;
                }
            }
        }

        #endregion

        /// <summary>
        /// Restores the photo library from the given paths and reboots the device when the restore
        /// succeeds.
        /// </summary>
        private class SavePhotoLibTask : SEAsyncExecuteTask
        {
            #region private field
            private SmartDevice device;
            private IList<string> pathList;
            private PhotoDB5 photoDB;
            #endregion

            #region constractor
            public SavePhotoLibTask(SmartDevice device, PhotoDB5 photoDB, IList<string> pathList,
               SESyncCompletedHandler callback, object userState)
                : base(device, userState, callback)
            {
                this.device = device;
                this.pathList = pathList;
                this.photoDB = photoDB;
            }
            #endregion

            #region override method

            protected override void OnExecute()
            {
                string photoPath = device.PhotoLibraryPath;
                // Change files are deleted only when there are paths to restore.
                if (pathList != null && pathList.Count != 0)
                {
                    photoDB.DeleteChangesFiles();
                }
                ScanDeletePhoto scan = new ScanDeletePhoto(device);
                scan.StartClearDeletePhoto(true);
                if (AppleMobileBackup.RestorePhotoLibrary(device, photoPath, pathList, this))
                {
                    this.SyncResult = SESyncResult.Success;
                    Loger.WriteLine("RebootEfficient Success", LogerLevel.Error);
                    device.Reboot();
                }
                else
                {
                    this.SyncResult = SESyncResult.Failed;
                    // When the restore set no error text, the library path is used so the failure
                    // still names a location.
                    if (string.IsNullOrEmpty(this.errorText))
                    {
                        this.errorText = photoPath;
                    }
                    Loger.WriteLine("PhotoLibrary copy failed!", LogerLevel.Error);
                    Loger.WriteLine("PhotoLibrary path: " + this.ErrorText, LogerLevel.Error);
                }
                this.FireComplete();
            }
            #endregion
        }
    }
}
