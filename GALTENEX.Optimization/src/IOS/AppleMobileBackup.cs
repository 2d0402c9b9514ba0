using System;
using System.Collections.Generic;
using System.IO;
using GALTENEX.Optimization.IOS.COM;
using GALTENEX.Optimization.IOS.Interop;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Backup, restore and backup password of a device, handed on to the native ITunesBackup
    /// (libEraseriMobile); the photo library moved through the device's file system.
    /// Codes: 0 success, -2 / -19 the device refuses (locked), -31 backup encrypted,
    /// -36 not enough space, -37 Find My iPhone on.
    /// </summary>
    public static class AppleMobileBackup
    {
        private static readonly object runningLock = new object();
        private static readonly List<ITunesBackup> running = new List<ITunesBackup>();

        private class BackupTask : SEAsyncTask
        {
            private readonly Func<BackupTask, int> work;
            private ITunesBackup iBackup;

            public BackupTask(Func<BackupTask, int> work, SESyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.work = work;
            }

            internal ITunesBackup CreateBackup()
            {
                iBackup = iTunesBackupHelper.CreateiTunesBackup();
                return iBackup;
            }

            internal int Progress(int percent)
            {
                OnProgress(percent);
                return 0;
            }

            protected override bool OnWork(object workUserState)
            {
                errorCode = work(this);
                return errorCode == 0;
            }

            public override void Cancel()
            {
                base.Cancel();
                if (iBackup != null)
                {
                    iTunesBackupHelper.KillAppleMobileBackup(iBackup);
                }
            }
        }

        private static ISEAsyncTask2 Start(Func<BackupTask, int> work, SESyncCompletedHandler completed, object userState)
        {
            BackupTask task = new BackupTask(work, completed, userState);
            task.Start();
            return task;
        }

        private static int Run(ITunesBackup iBackup, Func<ITunesBackup, int> call)
        {
            lock (runningLock)
            {
                running.Add(iBackup);
            }
            try
            {
                return call(iBackup);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("AppleMobileBackup failed: " + ex.Message, LogerLevel.Error);
                return -1;
            }
            finally
            {
                lock (runningLock)
                {
                    running.Remove(iBackup);
                }
            }
        }

        /// <summary>
        /// The folder that holds the device's backup folder (BackupDir of BackupDir/UDID): where the
        /// native restore looks for the folder named by the UDID.
        /// </summary>
        private static string BackupParent(string path)
        {
            return Path.GetDirectoryName(path.TrimEnd('/', '\\'));
        }

        /// <summary>
        /// Restores the device's backup folder path (BackupDir/UDID) to the device; returns 0 or the error code.
        /// </summary>
        public static int Restore(string udid, string path, string pwd, BackupAndResotreProgressCall progress, out ITunesBackup iBackup)
        {
            ITunesBackup backup = iTunesBackupHelper.CreateiTunesBackup();
            iBackup = backup;
            int code = Run(backup, b => iTunesBackupHelper.RestoreByiTunes(b, udid, BackupParent(path), pwd ?? string.Empty, progress));
            Loger.WriteLine("Restore returns " + code, LogerLevel.Info);
            return code;
        }

        public static ISEAsyncTask2 Restore(string udid, string path, string pwd, SESyncCompletedHandler completed, object userState)
        {
            return Start(task => Run(task.CreateBackup(), b => iTunesBackupHelper.RestoreByiTunes(b, udid, BackupParent(path), pwd ?? string.Empty, task.Progress)), completed, userState);
        }

        /// <summary>
        /// Backs the device up into backupDir/udid.
        /// </summary>
        public static ISEAsyncTask2 Backup(string udid, string backupDir, SESyncCompletedHandler completed, object userState)
        {
            return Start(task => Run(task.CreateBackup(), b => b.Backup(udid, backupDir, task.Progress)), completed, userState);
        }

        /// <summary>
        /// Backs the device up into backupDir/udid; then calls whenBackupFiles for each backup file
        /// named in checkFiles (false) and once at the end (true).
        /// </summary>
        public static ISEAsyncTask2 Backup(string udid, int osVerMajor, string backupDir, SESyncCompletedHandler completed, object userState,
            string[] checkFiles, WhenBackupFiles whenBackupFiles, bool bStop, bool bAttach)
        {
            return Start(task =>
            {
                int code = Run(task.CreateBackup(), b => b.Backup(udid, backupDir, task.Progress));
                if (code == 0 && whenBackupFiles != null)
                {
                    string deviceDir = Path.Combine(backupDir, udid);
                    foreach (string name in checkFiles ?? new string[0])
                    {
                        string file = BackupFilesManger.GetBackupFilePath(deviceDir, name);
                        if (File.Exists(file))
                        {
                            whenBackupFiles(file, false);
                        }
                    }
                    whenBackupFiles(string.Empty, true);
                }
                return code;
            }, completed, userState);
        }

        public static ISEAsyncTask2 ClearPassword(string udid, string password, SESyncCompletedHandler completed, object userState)
        {
            return Start(task => Run(task.CreateBackup(), b => iTunesBackupHelper.ClearPasswordByiTunes(b, udid, password ?? string.Empty)), completed, userState);
        }

        /// <summary>
        /// Tries a backup of the device into a scratch folder: 0 when it can be backed up,
        /// -19 / -2 when the locked device refuses, -31 when its backups are encrypted.
        /// iBackup: the backup object to run it with (a task's, so that Cancel stops it); null makes one.
        /// </summary>
        public static int IsEncry_BeforeBackup(string udid, ITunesBackup iBackup = null)
        {
            string scratch = Path.Combine(Path.GetTempPath(), "ws_backup_check_" + Guid.NewGuid().ToString("N"));
            try
            {
                return Run(iBackup ?? iTunesBackupHelper.CreateiTunesBackup(), b => b.Backup(udid, scratch, null));
            }
            finally
            {
                try
                {
                    if (Directory.Exists(scratch))
                    {
                        Directory.Delete(scratch, true);
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("IsEncry_BeforeBackup: " + ex.Message, LogerLevel.Warn);
                }
            }
        }

        public static ISEAsyncTask2 IsEncry_BeforeBackup(string udid, SESyncCompletedHandler completed, object userState)
        {
            return Start(task => IsEncry_BeforeBackup(udid, task.CreateBackup()), completed, userState);
        }

        /// <summary>
        /// Copies the device's photo library (/DCIM and /PhotoData) into localDir.
        /// </summary>
        public static bool ExportPhotoLibrary(FileSystemManger fileSystem, string localDir, int flag, ISEProgress progress)
        {
            bool result = true;
            if (!Directory.Exists(localDir))
            {
                Directory.CreateDirectory(localDir);
            }
            foreach (string dir in new[] { "/DCIM", "/PhotoData" })
            {
                if (fileSystem.DirectoryExists(dir))
                {
                    result = fileSystem.ExportDirToPC(dir, localDir, 50, progress) && result;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the photos in pathList from the device and writes the local photo library's
        /// PhotoData (Photos.sqlite, thumbnails) back to it.
        /// </summary>
        public static bool RestorePhotoLibrary(SmartDevice device, string photoPath, IList<string> pathList, ISEProgress progress)
        {
            try
            {
                FileSystemManger fileSystem = device.FileSystem;
                if (pathList != null)
                {
                    foreach (string path in pathList)
                    {
                        fileSystem.DeleteFile(path, false);
                    }
                }
                string photoData = Path.Combine(photoPath, "PhotoData");
                if (!Directory.Exists(photoData))
                {
                    return pathList != null;
                }
                string[] stale = new[] { "/PhotoData/Photos.sqlite-wal", "/PhotoData/Photos.sqlite-shm" };
                return fileSystem.ImportDirToDev(photoData, "/PhotoData", 90, progress, stale);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("RestorePhotoLibrary failed: " + ex.Message, LogerLevel.Error);
                if (progress != null)
                {
                    progress.ErrorText = ex.Message;
                }
                return false;
            }
        }

        /// <summary>
        /// Stops the backups and restores this program runs (wait: give them time to end).
        /// </summary>
        public static void CloseAppleMobileBackupExe(bool wait)
        {
            ITunesBackup[] list;
            lock (runningLock)
            {
                list = running.ToArray();
            }
            foreach (ITunesBackup iBackup in list)
            {
                iTunesBackupHelper.KillAppleMobileBackup(iBackup);
            }
            if (wait && list.Length > 0)
            {
                System.Threading.Thread.Sleep(1000);
            }
        }
    }
}
