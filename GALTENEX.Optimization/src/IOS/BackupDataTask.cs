/*
 * Runs a device backup on a worker thread and reports overall progress, each recovered data type
 * and each created backup path through the supplied handlers. OnExecute queues Backup, which
 * resolves the lock and encryption state and exports the recordings, photo database and photo
 * library straight from the device file system. Backup then clears stale entries, starts
 * BackupThread and polls until that thread sets bBackupOK. BackupThread runs AppleMobileBackup
 * with the key list that SetChechBackupFiles built; on failure it retries once with a plain backup
 * and then repairs from a Snapshot folder. Cancel sets isCancel, which Backup checks between
 * stages, and also cancels the inner backup task.
 */
namespace GALTENEX.Optimization.IOS
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using GALTENEX.Optimization.Tasks;
    using SearchOption = System.IO.SearchOption;
    /// <summary>
    /// Completion goes through the base class: the code sets syncResult, ErrorCode and errorText,
    /// then calls FireComplete.
    /// </summary>
    internal class BackupDataTask : SEAsyncExecuteTask
    {
        private readonly SmartDevice smartDev;
        /// <summary>
        /// Set by Cancel on the caller's thread and read by Backup between stages. Nothing shown
        /// resets it, so once an instance is cancelled it stays cancelled.
        /// </summary>
        private bool isCancel;
        /// <summary>
        /// The constructor argument can be overridden: SetChechBackupFiles forces it to false for
        /// CheckScan.
        /// </summary>
        private bool isTrialVersion = true;
        /// <summary>
        /// Backup entry names, either opaque keys or Manifest.mbdb, handed to the first backup
        /// call. ModifyBackup also uses them to pick which files to copy to the backup root.
        /// </summary>
        private readonly List<string> checkfilelist = new List<string>();
        /// <summary>
        /// Starts empty. It is filled only when the backup completes for the scan kinds, and
        /// CopySmsAttachFiles removes names from it as it finds them.
        /// </summary>
        private List<string> attachlist = new List<string>();
        private BackupFunctionKind functionKind;
        private BackupPathChangedHandler pathChanged;
        private BackupDataTypeFinishedHandler typeFinished;
        /// <summary>
        /// Starts true and is passed unchanged to the first backup call. SetChechBackupFiles clears
        /// it for non-trial runs on newer OS versions, on OS 7 and below, and for the scan kinds.
        /// </summary>
        private bool bBackupStop = true;
        private string DeviceBackupPath = string.Empty;
        private bool bBackupAttach;
        /// <summary>
        /// Backup waits in a one-second loop until BackupThread sets this. BackupThread sets it on
        /// both its normal and its exception path, so Backup never waits forever.
        /// </summary>
        private bool bBackupOK;
        /// <summary>
        /// Also set by BackupThread when it finishes; it ends the attachment-copy loop in
        /// CopySmsAttachFiles.
        /// </summary>
        private bool bCompleteBackup;
        /// <summary>
        /// Holds the retry task once BackupThread starts a second attempt, so Cancel always targets
        /// whichever backup is current.
        /// </summary>
        private ISEAsyncTask2 taskBackup;
        /// <summary>
        /// Reset to false before the first attempt and checked after it; when true it forces the
        /// retry path.
        /// </summary>
        private bool bBackupAgain;
        /// <summary>
        /// The six flags from here down are pair markers for GetBackupFileType. Each records that
        /// one file of a two-file data type has arrived. Backup resets all of them at the start of
        /// a run.
        /// </summary>
        private bool bContantImage;
        private bool bContant;
        private bool bLastBoot;
        private bool bRunApp;
        private bool bNoteiOS9;
        private bool bNote;

        public BackupDataTask(
            BackupFunctionKind functionKind,
            bool isTrialVersion,
            SmartDevice smartDev,
            BackupPathChangedHandler pathChanged,
            BackupDataTypeFinishedHandler typeFinished,
            SESyncCompletedHandler callback,
            object userState)
            : base(null, userState, callback)
        {
            this.pathChanged = pathChanged;
            this.typeFinished = typeFinished;
            this.isTrialVersion = isTrialVersion;
            this.smartDev = smartDev;
            this.functionKind = functionKind;
            // ExportNeedFiles, ReBackupFiles, ModifyBackup and BackupThread recompute this same
            // BackupDir/UDID folder on their own.
            this.DeviceBackupPath = Path.Combine(this.smartDev.BackupDir, this.smartDev.UDID);
            this.bBackupAttach = false;
            this.taskBackup = null;
            this.bBackupStop = true;
            if (isTrialVersion)
            {
                Loger.WriteLine("the user is Trial", LogerLevel.Error);
            }
            // Must run last, because it reads functionKind, isTrialVersion and smartDev. The
            // assignments just above also set bBackupAttach and bBackupStop, and
            // SetChechBackupFiles may override both values.
            this.SetChechBackupFiles();
        }

        /// <summary>
        /// Returns at once; all backup work happens on a thread-pool thread.
        /// </summary>
        protected override void OnExecute()
        {
            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    this.Backup();
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(ex, true, "BackupDataTask_Cancel");
                    // Backup may already have fired completion before it threw. This check stops a
                    // second completion, yet still guarantees the callback runs when the exception
                    // comes first.
                    if (!this.IsCompleted)
                    {
                        this.FireComplete(false);
                    }
                }
            });
        }

        public override void Cancel()
        {
            // Set before anything else so Backup's next check sees the cancellation even while the
            // inner cancel is still queued.
            this.isCancel = true;
            try
            {
                // The inner cancel runs on the pool, so Cancel itself does not block. taskBackup
                // is still null if BackupThread has not started, and then nothing is cancelled.
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    if (this.taskBackup != null)
                        this.taskBackup.Cancel();
                });
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "BackupDataTask_Cancel");
            }
            base.Cancel();
        }

        /// <summary>
        /// Turns inner backup progress into this task's progress and never lets the value go
        /// backwards. Any event below the current percentage is dropped.
        /// </summary>
        private void task_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.ProgressPercentage > e.ProgressPercentage)
            {
                return;
            }
            // For OS major below 8, inner values of 60 and above are squeezed so this branch never
            // reaches 80. Backup itself later steps the value through 20 to 90 and then 100.
            if (this.smartDev.OSVersion.Major < 8)
            {
                // At 90 or more the current value is simply re-reported. The scaling below cannot
                // raise it, because scaled values stay under 80.
                if (this.ProgressPercentage >= 90)
                {
                    base.OnProgress(this.ProgressPercentage);
                }
                if (e.ProgressPercentage >= 60)
                {
                    // Example: inner 70 gives (70-60)/2 = 5, so 65 is reported. Inner 100 gives
                    // 80, which fails the < 80 test and is dropped.
                    int overSixty = (e.ProgressPercentage - 60) / 2;
                    int scaledProgress = 60 + overSixty;
                    if ((scaledProgress < 80) && (scaledProgress > this.ProgressPercentage))
                    {
                        base.OnProgress(scaledProgress);
                    }
                }
                else
                {
                    base.OnProgress(e.ProgressPercentage);
                }
            }
            else if ((e.ProgressPercentage > this.ProgressPercentage) && (e.ProgressPercentage <= 100))
            {
                base.OnProgress(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Matches the lower-cased file name by substring against fixed keys and returns the data
        /// type it completes, or SE_NONE. The first matching branch wins, so the order of the
        /// branches matters. Two-file types (system tuneup, contacts, and notes on newer OS) report
        /// only when the second file of the pair arrives. Whichever file comes first just sets its
        /// flag and returns SE_NONE.
        /// </summary>
        private RecoverDataType GetBackupFileType(string filename)
        {
            RecoverDataType dataType = RecoverDataType.SE_NONE;
            if (filename.ToLower().Contains("manifest.mbdb"))
            {
                // Manifest.mbdb reports two flag values combined, so both types finish together.
                dataType = RecoverDataType.SE_LessUsedApp | RecoverDataType.SE_SafariCache;
            }
            else if (filename.ToLower().Contains("662bc19b13aecef58a7e855d0316e4cf61e2642b"))
            {
                // Example: if this key arrives first, bRunApp becomes true and SE_NONE is
                // returned. When the 75aa… key arrives later, it finds bRunApp set and returns
                // SE_SystemTuneup.
                this.bRunApp = true;
                if (this.bLastBoot)
                {
                    dataType = RecoverDataType.SE_SystemTuneup;
                }
            }
            else if (filename.ToLower().Contains("75aa7e5fc6302e6535464de776dadfeab284101e"))
            {
                this.bLastBoot = true;
                if (this.bRunApp)
                {
                    dataType = RecoverDataType.SE_SystemTuneup;
                }
            }
            else if (filename.ToLower().Contains("31bb7ba8914766d4ba40d6dfb6113c8b614be442"))
            {
                this.bContant = true;
                if (this.bContantImage)
                {
                    dataType = RecoverDataType.SE_Contact;
                }
            }
            else if (filename.ToLower().Contains("cd6702cea29fe89cf280a76794405adb17f9a0ee"))
            {
                this.bContantImage = true;
                if (this.bContant)
                {
                    dataType = RecoverDataType.SE_Contact;
                }
            }
            else if (filename.ToLower().Contains("3d0d7e5fb2ce288813306e4d4636395e047a3d28"))
            {
                dataType = RecoverDataType.SE_Message;
            }
            else if (filename.ToLower().Contains("2041457d5fe04d39d0ab481178355df6781e6858"))
            {
                dataType = RecoverDataType.SE_CalendarReminder;
            }
            else if (filename.ToLower().Contains("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c"))
            {
                this.bNote = true;
                // On OS major above 8, notes also need the 4f98… file. On 8 and below, this key
                // alone completes notes.
                if (this.smartDev.OSVersion.Major > 8)
                {
                    if (this.bNoteiOS9)
                    {
                        dataType = RecoverDataType.SE_Notes;
                    }
                }
                else
                {
                    dataType = RecoverDataType.SE_Notes;
                }
            }
            else if (filename.ToLower().Contains("4f98687d8ab0d6d1a371110e6b7300f6e465bef2"))
            {
                this.bNoteiOS9 = true;
                if (this.bNote)
                {
                    dataType = RecoverDataType.SE_Notes;
                }
            }
            else if (filename.ToLower().Contains("d1f062e2da26192a6625d968274bfda8d07821e4"))
            {
                dataType = RecoverDataType.SE_SafariBookmark;
            }
            else if (filename.ToLower().Contains("2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca") || filename.ToLower().Contains("5a4935c78a5255723f707230a451d79c540d2741"))
            {
                dataType = RecoverDataType.SE_CallHistory;
            }
            else if (filename.ToLower().Contains("fdda2f81cc0b838dc00e3050b14da7ef2d835f3c"))
            {
                dataType = RecoverDataType.SE_SafariCookie;
            }
            else if (filename.ToLower().Contains("e74113c185fd8297e140cfcf9c99436c5cc06b57") || filename.ToLower().Contains("ed50eadf14505ef0b433e0c4a380526ad6656d3a") || filename.ToLower().Contains("1d6740792a2b845f4c1e6220c43906d7f0afe8ab"))
            {
                dataType = RecoverDataType.SE_SafariHistory;
            }
            else if (filename.ToLower().Contains("4fd537947b443a8f108f9e5d1fdbda597350912c") || filename.ToLower().Contains("41de3395fac5f4cd5869b22ad071f316b7ab1039") || filename.ToLower().Contains("3c5e773de41193af7fb1b136084fe95988672874") || filename.ToLower().Contains("87be33a18e01324b28e107f8959ca0704be77114") || filename.ToLower().Contains("e0e26694f872dd4b801efab858a8f9e95214e3e3") || filename.ToLower().Contains("d92603640b56c026eb85da5957d6de5ef0bca611") || filename.ToLower().Contains("37bba848f152455e4bf59e3ff9811996c086c2e9") || filename.ToLower().Contains("53c49696c3bad60b6bad9fe5efcb4980eb6d1fa2") || filename.ToLower().Contains("978d45e4877bc4eb5d075da429a7ed189df002e9") || filename.ToLower().Contains("e5b4ef4c5f14e91137ba86d5517b80a3fc15ac13"))
            {
                dataType = RecoverDataType.SE_Keyboard;
            }
            else if (filename.ToLower().Contains("12b144c0bd44f2b3dffd9186d3f9c05b917cee25") || filename.ToLower().Contains("photos.sqlite"))
            {
                dataType = RecoverDataType.SE_Photos;
            }
            else if (filename.ToLower().Contains("303e04f2a5b473c5ca2127d65365db4c3e055c05") || filename.ToLower().Contains("recordings.db"))
            {
                dataType = RecoverDataType.SE_VoiceMemo;
            }
            // Logged for every lookup, including names that match nothing.
            Loger.WriteLine($"File name is:{filename}, Scan Type is:{dataType}", LogerLevel.Debug);
            return dataType;
        }

        /// <summary>
        /// Rebuilds checkfilelist and sets bBackupStop and bBackupAttach from the function kind,
        /// trial flag and OS version. Example: a non-trial AllScan on OS 10 gives 11 entries (3
        /// base, cd67…, notes, bookmarks, 5a49…, Manifest.mbdb, 4f98…, e741…, fdda…), with
        /// bBackupStop false and bBackupAttach true.
        /// </summary>
        private void SetChechBackupFiles()
        {
            this.checkfilelist.Clear();
            string[] collection = new string[] { "31bb7ba8914766d4ba40d6dfb6113c8b614be442", "3d0d7e5fb2ce288813306e4d4636395e047a3d28", "2041457d5fe04d39d0ab481178355df6781e6858" };
            this.checkfilelist.AddRange(collection);
            // SystemOptimize and the scan kinds are distinct values, so Manifest.mbdb is added at
            // most once.
            if (this.functionKind == BackupFunctionKind.SystemOptimize)
            {
                this.checkfilelist.Add("662bc19b13aecef58a7e855d0316e4cf61e2642b");
                this.checkfilelist.Add("75aa7e5fc6302e6535464de776dadfeab284101e");
                this.checkfilelist.Add("Manifest.mbdb");
            }
            if ((this.functionKind == BackupFunctionKind.AllScan) || (this.functionKind == BackupFunctionKind.CheckScan))
            {
                this.checkfilelist.Add("cd6702cea29fe89cf280a76794405adb17f9a0ee");
            }
            if (this.functionKind == BackupFunctionKind.CheckScan)
            {
                // CheckScan always takes the full, non-trial list, whatever was passed in.
                this.isTrialVersion = false;
            }
            // Trial runs keep only the base keys, plus the notes key below OS 9, and return early.
            // That leaves bBackupStop true and bBackupAttach false.
            if (this.isTrialVersion)
            {
                if (this.smartDev.OSVersion.Major < 9)
                {
                    this.checkfilelist.Add("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                }
                return;
            }
            this.checkfilelist.Add("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
            this.checkfilelist.Add("d1f062e2da26192a6625d968274bfda8d07821e4");
            // This is a Version comparison, so 8.4 itself does not qualify, while 8.4.1 and 9.0
            // do.
            if (this.smartDev.OSVersion > new Version(8, 4))
            {
                this.bBackupStop = false;
                this.bBackupAttach = true;
            }
            if (this.smartDev.OSVersion.Major > 7)
            {
                this.checkfilelist.Add("5a4935c78a5255723f707230a451d79c540d2741");
            }
            else
            {
                this.bBackupStop = false;
                this.checkfilelist.Add("2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca");
            }
            if ((this.functionKind == BackupFunctionKind.AllScan) || (this.functionKind == BackupFunctionKind.CheckScan))
            {
                this.bBackupAttach = true;
                this.bBackupStop = false;
                this.checkfilelist.Add("Manifest.mbdb");
                if (this.smartDev.OSVersion.Major > 8)
                {
                    this.checkfilelist.Add("4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                }
                // Exactly one history key is added, chosen by OS major version: above 7, exactly
                // 7, or below 7.
                if (this.smartDev.OSVersion.Major > 7)
                {
                    this.checkfilelist.Add("e74113c185fd8297e140cfcf9c99436c5cc06b57");
                }
                else if (this.smartDev.OSVersion.Major == 7)
                {
                    this.checkfilelist.Add("ed50eadf14505ef0b433e0c4a380526ad6656d3a");
                }
                else
                {
                    this.checkfilelist.Add("1d6740792a2b845f4c1e6220c43906d7f0afe8ab");
                }
                this.checkfilelist.Add("fdda2f81cc0b838dc00e3050b14da7ef2d835f3c");
            }
        }

        /// <summary>
        /// Pulls the recordings database and its -shm and -wal side files from the device. They are
        /// saved under the 303e… key names in the device backup folder, next to the backup entries.
        /// </summary>
        private void ExportRecording(string SavePath)
        {
            try
            {
                string filename = "/Recordings/Recordings.db";
                string shmFile = "/Recordings/Recordings.db-shm";
                string walFile = "/Recordings/Recordings.db-wal";
                string localDb = Path.Combine(SavePath, "303e04f2a5b473c5ca2127d65365db4c3e055c05");
                string localShm = Path.Combine(SavePath, "303e04f2a5b473c5ca2127d65365db4c3e055c05-shm");
                string localWal = Path.Combine(SavePath, "303e04f2a5b473c5ca2127d65365db4c3e055c05-wal");
                if (!Directory.Exists(SavePath))
                {
                    Directory.CreateDirectory(SavePath);
                }
                // The three files are copied together because, with SQLite's write-ahead log,
                // recent commits may still be in the -wal file and not yet in the main database.
                this.smartDev.FileSystem.ExportFileToPC(filename, localDb);
                this.smartDev.FileSystem.ExportFileToPC(shmFile, localShm);
                this.smartDev.FileSystem.ExportFileToPC(walFile, localWal);
                SQLiteHelper.IsSqliteFile(localDb);
                // Passing the key through GetBackupFileType yields SE_VoiceMemo. The type is
                // reported unless one of the calls above throws.
                this.UpdateDataTypeFinish(this.GetBackupFileType("303e04f2a5b473c5ca2127d65365db4c3e055c05"));
            }
            catch (Exception exception)
            {
                Loger.WriteLine("ExportRecording failed: " + exception.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// Exports the photo database and its side files into the local photo library folder, not
        /// the backup folder. It then reports SE_Photos through the "photos.sqlite" name match.
        /// </summary>
        private void ExportPhoto(string SavePath)
        {
            try
            {
                string photoDataDir = Path.Combine(this.smartDev.PhotoLibraryPath, "Media/PhotoData");
                if (!Directory.Exists(photoDataDir))
                {
                    Directory.CreateDirectory(photoDataDir);
                }
                string filename = "/PhotoData/Photos.sqlite";
                string shmFile = "/PhotoData/Photos.sqlite-shm";
                string walFile = "/PhotoData/Photos.sqlite-wal";
                string localDb = Path.Combine(photoDataDir, "Photos.sqlite");
                string localShm = Path.Combine(photoDataDir, "Photos.sqlite-shm");
                string localWal = Path.Combine(photoDataDir, "Photos.sqlite-wal");
                FileSystemManger manger = this.smartDev.FileSystem;
                // If the export reports failure, it is tried once more with a freshly created
                // FileSystemManger for the device. That new manager also handles the side files.
                if (!manger.ExportFileToPC(filename, localDb))
                {
                    manger = new FileSystemManger(this.smartDev);
                    manger.ExportFileToPC(filename, localDb);
                }
                manger.ExportFileToPC(shmFile, localShm);
                manger.ExportFileToPC(walFile, localWal);
                if (SQLiteHelper.IsSqliteFile(localDb))
                {
                    try
                    {
                        // The copy keeps a separate "_scan" file, but only when the export is a
                        // valid SQLite file. File.Copy without overwrite throws if the target
                        // exists, and that error is ignored. Backup deletes the photo library
                        // folder first, so the target is normally absent.
                        File.Copy(localDb, localDb + "_scan");
                    }
                    catch
                    {
                    }
                }
                this.UpdateDataTypeFinish(this.GetBackupFileType("photos.sqlite"));
            }
            catch (Exception exception)
            {
                Loger.WriteLine("ExportNeedFiles failed: " + exception.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// Runs before ReBackupFiles and BackupThread in Backup. The recordings go to the backup
        /// folder, while the photo database and library go under PhotoLibraryPath/Media.
        /// </summary>
        private void ExportNeedFiles()
        {
            string SavePath = Path.Combine(this.smartDev.BackupDir, this.smartDev.UDID);
            this.ExportRecording(SavePath);
            this.ExportPhoto(SavePath);
            this.BackupPhotoLibrary();
        }

        /// <summary>
        /// Clears leftovers of an earlier backup. It removes the Snapshot folder and asks
        /// BackupFilesManger to drop the listed keys from the backup. Only if that call succeeds
        /// does it delete the matching loose files at the folder root, so the two are removed
        /// together.
        /// </summary>
        private void ReBackupFiles()
        {
            string backuppath = Path.Combine(this.smartDev.BackupDir, this.smartDev.UDID);
            if (Directory.Exists(backuppath))
            {
                string path = Path.Combine(backuppath, "Snapshot");
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception exception)
                {
                    Loger.WriteLine(exception, true, "Delete Dir failed: " + path);
                }
                string[] backupKeys = new string[] { "31bb7ba8914766d4ba40d6dfb6113c8b614be442", "3d0d7e5fb2ce288813306e4d4636395e047a3d28", "2041457d5fe04d39d0ab481178355df6781e6858", "662bc19b13aecef58a7e855d0316e4cf61e2642b", "75aa7e5fc6302e6535464de776dadfeab284101e", "cd6702cea29fe89cf280a76794405adb17f9a0ee", "5a4935c78a5255723f707230a451d79c540d2741", "d1f062e2da26192a6625d968274bfda8d07821e4", "12b144c0bd44f2b3dffd9186d3f9c05b917cee25" };
                if (BackupFilesManger.DeleteBackupKey(backuppath, backupKeys, MbdbFileType.File))
                {
                    foreach (string key in backupKeys)
                    {
                        try
                        {
                            string filePath = Path.Combine(backuppath, key);
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After a successful backup, copies entries found anywhere under the backup folder to its
        /// root under their bare names. The list is checkfilelist plus one extra key, and five
        /// version-specific keyboard keys on OS 7 and below. A file already at the root is left
        /// alone.
        /// </summary>
        private void ModifyBackup()
        {
            try
            {
                List<string> list = new List<string>();
                list.AddRange(this.checkfilelist);
                list.Add("0b68edc697a550c9b977b77cd012fa9a0557dfcb");
                if (this.smartDev.OSVersion.Major == 7)
                {
                    list.Add("d92603640b56c026eb85da5957d6de5ef0bca611");
                    list.Add("37bba848f152455e4bf59e3ff9811996c086c2e9");
                    list.Add("53c49696c3bad60b6bad9fe5efcb4980eb6d1fa2");
                    list.Add("978d45e4877bc4eb5d075da429a7ed189df002e9");
                    list.Add("e5b4ef4c5f14e91137ba86d5517b80a3fc15ac13");
                }
                else if (this.smartDev.OSVersion.Major < 7)
                {
                    list.Add("4fd537947b443a8f108f9e5d1fdbda597350912c");
                    list.Add("41de3395fac5f4cd5869b22ad071f316b7ab1039");
                    list.Add("3c5e773de41193af7fb1b136084fe95988672874");
                    list.Add("87be33a18e01324b28e107f8959ca0704be77114");
                    list.Add("e0e26694f872dd4b801efab858a8f9e95214e3e3");
                }
                string path = Path.Combine(this.smartDev.BackupDir, this.smartDev.UDID);
                if (Directory.Exists(path))
                {
                    foreach (string fileName in list)
                    {
                        // Searches subfolders too and takes the first result when several files
                        // share the name.
                        string[] files = Directory.GetFiles(path, fileName, SearchOption.AllDirectories);
                        if ((files != null) && (files.Length != 0))
                        {
                            string destFileName = Path.Combine(path, fileName);
                            if (!File.Exists(destFileName))
                            {
                                File.Copy(files[0], destFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Loger.WriteLine("FindBackupFiles failed: " + exception.Message, LogerLevel.Error);
            }
        }

        private void Backup()
        {
            // The pair flags must start cleared, so that types seen in an earlier run are not
            // reported early in this one.
            this.bLastBoot = false;
            this.bRunApp = false;
            this.bContant = false;
            this.bContantImage = false;
            this.bNote = false;
            this.bNoteiOS9 = false;
            try
            {
                // Closes any backup process that is still running and waits before touching the
                // folder. Failures anywhere in this preparation block are ignored.
                AppleMobileBackup.CloseAppleMobileBackupExe(false);
                Thread.Sleep(2000);
                if (!Directory.Exists(this.smartDev.BackupDir))
                {
                    Directory.CreateDirectory(this.smartDev.BackupDir);
                }
                else
                {
                    // Only an existing backup folder can hold stale entries to clear.
                    this.ReBackupFiles();
                }
            }
            catch
            {
            }
            DateTime startTime = DateTime.Now;
            Loger.WriteLine("<SE_TIME> Backup is Encry time: " + startTime.ToString(), LogerLevel.Error);
            // Resolves a status code, and any nonzero value ends the run as a failure with that
            // code. Examples: not protected gives -35 and fails; LockScreen 0 with an encrypted
            // backup gives -31 and fails. A pre-backup check returning -2 or -19 maps to -35. Any
            // other value, with the backup not encrypted, gives 0 and the run continues.
            int lockScreen = 0;
            if (this.smartDev.IsRebootNoPasswordProtect)
            {
                lockScreen = this.smartDev.LockScreen;
                if (lockScreen == -35)
                {
                    ISEAsyncTask2 task = AppleMobileBackup.IsEncry_BeforeBackup(this.smartDev.UDID, null, null);
                    task.WaitDone();
                    lockScreen = task.ErrorCode;
                    if ((task.ErrorCode == -19) || (task.ErrorCode == -2))
                    {
                        lockScreen = -35;
                    }
                }
            }
            else
            {
                lockScreen = -35;
            }
            // A cancel that arrives before the backup starts completes the task as Cancelled, and
            // nothing else runs.
            if (this.isCancel)
            {
                this.syncResult = SESyncResult.Cancelled;
                base.FireComplete();
            }
            else
            {
                if ((lockScreen != -35) && this.smartDev.IsBackupEncrypt)
                {
                    lockScreen = -31;
                }
                if ((lockScreen != -35) && (lockScreen != -31))
                {
                    lockScreen = 0;
                }
                if (lockScreen != 0)
                {
                    Loger.WriteLine("Backup is Encryed, Encryed code is : " + lockScreen, LogerLevel.Error);
                    this.syncResult = SESyncResult.Failed;
                    this.ErrorCode = lockScreen;
                    base.errorText = "Device Backup is Encryed";
                    base.FireComplete(false);
                }
                else
                {
                    base.OnProgress(10);
                    this.bBackupOK = false;
                    try
                    {
                        // The photo library folder is wiped so the exports that follow start from
                        // an empty folder.
                        if (Directory.Exists(this.smartDev.PhotoLibraryPath))
                        {
                            Directory.Delete(this.smartDev.PhotoLibraryPath, true);
                        }
                    }
                    catch (Exception exception)
                    {
                        Loger.WriteLine("Delete dir failed: " + exception, LogerLevel.Error);
                    }
                    string path = Path.Combine(this.smartDev.PhotoLibraryPath, "Media");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    Loger.WriteLine("<SE_TIME> Backup  start time: " + DateTime.Now.ToString(), LogerLevel.Error);
                    this.ExportNeedFiles();
                    this.ReBackupFiles();
                    // BackupThread gets its own thread, and this thread polls it every second.
                    // There is no timeout; the loop relies on BackupThread always setting
                    // bBackupOK.
                    new Thread(new ThreadStart(this.BackupThread)).Start();
                    while (!this.bBackupOK)
                    {
                        Thread.Sleep(1000);
                    }
                    // Moves progress through 20, 30 … 90 every half second and skips values
                    // already passed. Example: at 75 only 80 and 90 are reported. A cancel breaks
                    // out early.
                    int step = 2;
                    while (step < 10)
                    {
                        int stepProgress = step * 10;
                        if (this.ProgressPercentage < stepProgress)
                        {
                            base.OnProgress(step * 10);
                        }
                        if (this.isCancel)
                        {
                            break;
                        }
                        Thread.Sleep(500);
                        step++;
                    }
                    // After a retry, this reads the second task's error code, because BackupThread
                    // replaces taskBackup.
                    bool success = (this.taskBackup != null) && (this.taskBackup.ErrorCode == 0);
                    if (success && !this.isCancel)
                    {
                        this.ModifyBackup();
                    }
                    DateTime endTime = DateTime.Now;
                    Loger.WriteLine("<SE_TIME> Backup  End  time: " + endTime.ToString(), LogerLevel.Error);
                    TimeSpan span = endTime - startTime;
                    string message = string.Empty;
                    if (span.TotalMinutes < 1.0)
                    {
                        message = $"<SE_TIME> Backup use seconds is:{span.TotalSeconds}(s) ";
                    }
                    else
                    {
                        message = $"<SE_TIME> Backup use mintunes is:{span.TotalMinutes}(min) ";
                    }
                    Loger.WriteLine(message, LogerLevel.Error);
                    // 100 is reported before completion on every path, including failure and
                    // cancellation.
                    base.OnProgress(100);
                    if (this.isCancel)
                    {
                        this.syncResult = SESyncResult.Cancelled;
                        base.FireComplete();
                    }
                    else
                    {
                        if (success)
                        {
                            this.syncResult = SESyncResult.Success;
                        }
                        else
                        {
                            base.errorText = "Backup Fail";
                            this.SyncResult = SESyncResult.Failed;
                        }
                        base.FireComplete();
                        Loger.WriteLine("<SE_TIME> Backup FireComplete " + startTime.ToString(), LogerLevel.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Raises progress one step per second from 0 up to 9. It stops once progress has already
        /// passed the counter or the result is Cancelled or Failed.
        /// </summary>
        private void UpdateBackupEncrytProgress()
        {
            int percent = 0;
            while (percent < 10)
            {
                if ((this.ProgressPercentage > percent) || ((this.syncResult == SESyncResult.Cancelled) || (this.syncResult == SESyncResult.Failed)))
                {
                    return;
                }
                base.OnProgress(percent);
                Thread.Sleep(1000);
                percent++;
            }
        }

        /// <summary>
        /// File callback for the first backup call. It is called with a file path as files arrive,
        /// and with bComplete at the end, and it always returns 0. Each existing file is passed to
        /// GetBackupFileType so its data type can be reported.
        /// </summary>
        private int WhenBackupFiles(string BackupFilepath, bool bComplete)
        {
            try
            {
                if (!string.IsNullOrEmpty(BackupFilepath) && File.Exists(BackupFilepath))
                {
                    string filename = Path.GetFileName(BackupFilepath);
                    this.UpdateDataTypeFinish(this.GetBackupFileType(filename));
                }
                // On completion it writes the info plist. For the scan kinds it also reads
                // attachment names from the 3d0d… file into attachlist.
                if (bComplete)
                {
                    new BackupFilesManger(this.smartDev).CreateInfoPlist(this.DeviceBackupPath, false);
                    if ((this.functionKind == BackupFunctionKind.AllScan) || (this.functionKind == BackupFunctionKind.CheckScan))
                    {
                        string path = Path.Combine(this.DeviceBackupPath, "3d0d7e5fb2ce288813306e4d4636395e047a3d28");
                        SmsAttack attack = new SmsAttack();
                        this.attachlist = attack.GetAllAttchment(this.smartDev.OSVersion.Major, path);
                    }
                    // On OS above 7 the list holds the 5a49… call-history key, but an older 2b2b…
                    // file found anywhere in the folder is still moved to the root.
                    if (this.smartDev.OSVersion.Major > 7)
                    {
                        string pattern = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";
                        string[] files = Directory.GetFiles(this.DeviceBackupPath, pattern, SearchOption.AllDirectories);
                        if (((files != null) && (files.Length != 0)) && File.Exists(files[0]))
                        {
                            this.CopyBackupFiles(files[0]);
                        }
                    }
                    // Started even when attachlist is empty; the copy loop then ends at once.
                    new Thread(new ThreadStart(this.CopySmsAttachFiles)).Start();
                }
            }
            catch (Exception exception)
            {
                Loger.WriteLine("WhenBackupFiles failed: " + exception.Message, LogerLevel.Error);
            }
            return 0;
        }

        /// <summary>
        /// Makes repeated passes over a copy of attachlist, moving every attachment found on disk
        /// to the backup root and removing it from the list. Names not yet written stay for the
        /// next pass. The loop ends when the list is empty or BackupThread sets bCompleteBackup.
        /// </summary>
        private void CopySmsAttachFiles()
        {
            while ((this.attachlist.Count > 0) && !this.bCompleteBackup)
            {
                string[] attachNames = this.attachlist.ToArray();
                try
                {
                    foreach (string attachName in attachNames)
                    {
                        if (!Directory.Exists(this.DeviceBackupPath))
                        {
                            // If the backup folder disappears the pass is cut short, and the outer
                            // loop checks its conditions again.
                            break;
                        }
                        string[] files = Directory.GetFiles(this.DeviceBackupPath, attachName, SearchOption.AllDirectories);
                        if ((files != null) && (files.Length != 0))
                        {
                            this.CopyBackupFiles(files[0]);
                            if (this.attachlist.Contains(attachName))
                            {
                                this.attachlist.Remove(attachName);
                            }
                        }
                        Thread.Sleep(30);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Moves a file to the backup root. It does nothing when the source already is the root
        /// file (compared case-insensitively), when the target exists, or when the source is
        /// missing. It copies with overwrite and then deletes the source, and a failed delete
        /// leaves both copies. It always returns 0.
        /// </summary>
        private int CopyBackupFiles(string BackupFilepath)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.DeviceBackupPath) && Directory.Exists(this.DeviceBackupPath))
                {
                    string destPath = Path.Combine(this.DeviceBackupPath, Path.GetFileName(BackupFilepath));
                    if ((destPath.ToLower() != BackupFilepath.ToLower()) && (!File.Exists(destPath) && File.Exists(BackupFilepath)))
                    {
                        File.Copy(BackupFilepath, destPath, true);
                        try
                        {
                            File.Delete(BackupFilepath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Loger.WriteLine("CopyBackupFiles failed: " + exception.Message, LogerLevel.Error);
            }
            return 0;
        }

        private void BackupPhotoLibrary()
        {
            // The flag stays false while the export runs and is set true afterwards, even if the
            // export throws.
            this.smartDev.PhotoLibaryExport = false;
            try
            {
                string tempPhotos = Path.Combine(this.smartDev.PhotoLibraryPath, "Media");
                AppleMobileBackup.ExportPhotoLibrary(this.smartDev.FileSystem, tempPhotos, 0, this);
            }
            catch
            {
            }
            this.smartDev.PhotoLibaryExport = true;
        }

        /// <summary>
        /// Recovers a backup from its Snapshot folder, then deletes that folder. It returns false
        /// only when the copying throws; a failed delete of the folder is ignored.
        /// </summary>
        private bool AutoRepairBackup(string backuppath)
        {
            string destFileName;
            string sourceFileName;
            string path;
            string[] files;
            bool repaired = true;
            Loger.WriteLine("start AutoRepairBackup", LogerLevel.Error);
            try
            {
                path = Path.Combine(backuppath, "Snapshot");
                if (Directory.Exists(path))
                {
                    destFileName = string.Empty;
                    sourceFileName = string.Empty;
                    // Manifest.mbdb and Manifest.plist overwrite the root copies. Every other
                    // Snapshot file is copied only if the root lacks it, so the manifests just
                    // copied are skipped in the loop.
                    sourceFileName = Path.Combine(path, "Manifest.mbdb");
                    if (File.Exists(sourceFileName))
                    {
                        destFileName = Path.GetFileName(sourceFileName);
                        destFileName = Path.Combine(backuppath, destFileName);
                        File.Copy(sourceFileName, destFileName, true);
                    }
                    sourceFileName = Path.Combine(path, "Manifest.plist");
                    if (File.Exists(sourceFileName))
                    {
                        destFileName = Path.GetFileName(sourceFileName);
                        destFileName = Path.Combine(backuppath, destFileName);
                        File.Copy(sourceFileName, destFileName, true);
                    }
                    files = Directory.GetFiles(path);
                    if ((files != null) && (files.Length != 0))
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            sourceFileName = files[i];
                            destFileName = Path.GetFileName(sourceFileName);
                            destFileName = Path.Combine(backuppath, destFileName);
                            if (!File.Exists(destFileName))
                            {
                                File.Copy(sourceFileName, destFileName, false);
                            }
                        }
                    }
                    try
                    {
                        Directory.Delete(path, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception exception)
            {
                Loger.WriteLine("AutoRepairBackup failed: " + exception.Message, LogerLevel.Error);
                repaired = false;
            }
            Loger.WriteLine("End AutoRepairBackup", LogerLevel.Error);
            return repaired;
        }

        /// <summary>
        /// Runs the backup itself and forwards each file created under the device folder, including
        /// subfolders, to pathChanged. The first attempt uses checkfilelist, both flags and the
        /// WhenBackupFiles callback. On an error, or if bBackupAgain is set, it cancels, restarts
        /// the backup process and runs a plain backup that gets no key list or callback. If that
        /// fails too and was not cancelled, AutoRepairBackup runs.
        /// </summary>
        private void BackupThread()
        {
            FileSystemWatcher watcher = new FileSystemWatcher();
            try
            {
                AppleMobileBackup.CloseAppleMobileBackupExe(false);
                Thread.Sleep(2000);
                string deviceBackupDir = Path.Combine(this.smartDev.BackupDir, this.smartDev.UDID);
                if (!Directory.Exists(deviceBackupDir))
                {
                    Directory.CreateDirectory(deviceBackupDir);
                }
                this.bCompleteBackup = false;
                this.bBackupAgain = false;
                watcher.Path = deviceBackupDir;
                watcher.IncludeSubdirectories = true;
                watcher.EnableRaisingEvents = true;
                watcher.Created += new FileSystemEventHandler(this.FileChange);
                // Blocks in WaitDone. taskBackup is stored first, so Cancel can reach it while
                // this thread waits.
                this.taskBackup = AppleMobileBackup.Backup(this.smartDev.UDID, this.smartDev.OSVersion.Major, this.smartDev.BackupDir, null, null, this.checkfilelist.ToArray(), new COM.WhenBackupFiles(this.WhenBackupFiles), this.bBackupStop, this.bBackupAttach);
                this.taskBackup.ProgressChanged += new ProgressChangedEventHandler(this.task_ProgressChanged);
                this.taskBackup.WaitDone();
                Loger.WriteLine("Backup first return is: " + this.taskBackup.ErrorCode.ToString(), LogerLevel.Error);
                if ((this.taskBackup.ErrorCode != 0) || this.bBackupAgain)
                {
                    if (!this.taskBackup.IsCancelled)
                    {
                        this.taskBackup.Cancel();
                    }
                    AppleMobileBackup.CloseAppleMobileBackupExe(false);
                    Thread.Sleep(2000);
                    if (!Directory.Exists(this.smartDev.BackupDir))
                    {
                        Directory.CreateDirectory(this.smartDev.BackupDir);
                    }
                    this.taskBackup = AppleMobileBackup.Backup(this.smartDev.UDID, this.smartDev.BackupDir, null, null);
                    this.taskBackup.ProgressChanged += new ProgressChangedEventHandler(this.task_ProgressChanged);
                    this.taskBackup.WaitDone();
                    Loger.WriteLine("Backup second return is: " + this.taskBackup.ErrorCode.ToString(), LogerLevel.Error);
                    if (!this.taskBackup.IsCancelled && (this.taskBackup.ErrorCode != 0))
                    {
                        string backuppath = Path.Combine(this.smartDev.BackupDir, this.smartDev.UDID);
                        this.AutoRepairBackup(backuppath);
                    }
                }
                // Both flags are set on the normal and the exception path. One releases Backup's
                // wait and the other ends CopySmsAttachFiles.
                this.bBackupOK = true;
                this.bCompleteBackup = true;
            }
            catch (Exception exception)
            {
                Loger.WriteLine("BackupThread failed: " + exception.Message, LogerLevel.Error);
                this.bBackupOK = true;
                this.bCompleteBackup = true;
            }
            // The watcher is disposed only after both flags are set, so created-file events keep
            // arriving until the backup has finished.
            watcher.Dispose();
        }

        /// <summary>
        /// Runs on a watcher thread, not on the backup threads.
        /// </summary>
        public void FileChange(object sender, FileSystemEventArgs e)
        {
            this.UpdatePathChange(e.FullPath);
        }

        private void UpdatePathChange(string backupPath)
        {
            if (!string.IsNullOrEmpty(backupPath) && (this.pathChanged != null))
            {
                BackupPathChangedEventArgs args = new BackupPathChangedEventArgs(backupPath);
                this.pathChanged(this, args);
            }
        }

        private void UpdateDataTypeFinish(RecoverDataType newFinishedType)
        {
            // SE_NONE is never reported, so unmatched names and the first file of a pair raise no
            // event.
            if ((this.typeFinished != null) && (newFinishedType != RecoverDataType.SE_NONE))
            {
                BackupDataTypeFinishedEventargs eventargs = new BackupDataTypeFinishedEventargs(newFinishedType);
                this.typeFinished(this, eventargs);
            }
        }
    }
}
