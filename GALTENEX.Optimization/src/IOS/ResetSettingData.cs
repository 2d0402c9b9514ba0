/*
 * Erases an attached device by restoring a prepared backup onto it. ResetiPhoneData first builds
 * that backup under SaveDir/UDID through CreateResetSettingRes, and only if that succeeds renames
 * the device and runs RestoreData. RestoreData empties the device's root folder, keeping only an
 * allow-list, before streaming the backup back. SetStopReset can be called alongside a running
 * reset to halt the backup process and file writes. DelSettingBackupFiles removes the prepared
 * data afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GALTENEX.Common.Data;
using System.Xml.Serialization;

namespace GALTENEX.Optimization.IOS
{
    public class ResetSettingData
    {
        /// <summary>
        /// Device every operation targets; its UDID names the per-device backup subfolder.
        /// </summary>
        private SmartDevice iphonedev = null;

        /// <summary>
        /// Copied once from dev.BackupDir in the constructor, so later changes to BackupDir are not
        /// seen here.
        /// </summary>
        private string SaveDir; //备份文件夹

        public ResetSettingData(SmartDevice dev)
        {
            iphonedev = dev;
            SaveDir = dev.BackupDir;
        }


        /// <summary>
        /// Always returns true; it does not report whether closing the backup process or stopping
        /// writes worked.
        /// </summary>
        public bool SetStopReset()
        {
            bool bRet = true;

            AppleMobileBackup.CloseAppleMobileBackupExe(true);
            iphonedev.FileSystem.SetStopWriteFile(true);
            return bRet;
        }

        /// <summary>
        /// 擦除数据会修改计算机的备份数据
        /// </summary>
        /// <param name="progress"></param>
        /// <returns></returns>
        public bool ResetiPhoneData(GALTENEX.Optimization.Tasks.ISEProgress progress)
        {
            bool bRet = true;

            if (progress != null)
            {
                // Reports progress 1 on the caller's progress before any work starts.
                progress.OnProgress(1);
            }

            GALTENEX.Optimization.Tasks.ISEProgress mediaProgress = null;

            //重置iphone进度
            if (progress != null)
            {
                // The restore reports through this wrapper rather than directly on the caller's
                // progress; it stays null when no progress was given.
                mediaProgress = new GALTENEX.Optimization.Tasks.SEStepsProgress(progress, 2);
            }

            //创建擦除所需文件
            if (bRet)
            {
                bRet = CreateResetSettingRes();
            }

            //擦除数据
            if (bRet)
            {
                //更名
                iphonedev.DeviceName = iphonedev.DeviceClass;
                //设备刷新后，可能会发生多次设备的添加和删除，因此休眠等待设备删除和添加的结束后操作，开始进行还原擦除数据
                System.Threading.Thread.Sleep(3000);
                // The device is renamed to its DeviceClass value before the restore starts.
                bRet = RestoreData(mediaProgress);

                if (mediaProgress != null)
                {
                    if (bRet)
                    {
                        mediaProgress.SyncResult = SESyncResult.Success;
                    }
                    else
                    {
                        mediaProgress.SyncResult = SESyncResult.Failed;
                    }
                }
            }
            else if (progress != null)
            {
                // Only a failure to create the reset files marks the caller's progress failed
                // here; restore outcomes are set on mediaProgress instead.
                progress.SyncResult = SESyncResult.Failed;
            }



            return bRet;
        }

        /// <summary>
        /// 通过restorer还原数据
        /// </summary>
        /// <param name="progress"></param>
        /// <returns></returns>
        private bool RestoreData(GALTENEX.Optimization.Tasks.ISEProgress progress)
        {
            bool bRet = true;

            try
            {
                // An empty SaveDir fails without touching progress or the device.
                if (string.IsNullOrEmpty(SaveDir))
                {
                    return false;
                }
                //导入前先把老的数据删除，保证数据的原始性
                DelOtherFiles();




                // Same folder CreateResetSettingRes filled, so creation must run first.
                string dir = Path.Combine(SaveDir, iphonedev.UDID);

                //restorer
                MobileBackup2Servic service = new MobileBackup2Servic(iphonedev);
                int nRet = service.Restore(dir, progress);
                // Stop is skipped if Restore throws, since control jumps to the catch.
                service.Stop();
                // Zero means success; any other value is copied into progress.ErrorCode.
                if (nRet == 0)
                {
                    if (progress != null)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }
                }
                else
                {
                    if (progress != null)
                    {
                        progress.ErrorCode = nRet;
                        progress.SyncResult = SESyncResult.Failed;
                    }
                    bRet = false;
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine("RestoreData failed : " + ex.Message, LogerLevel.Error);
                bRet = false;
                if (progress != null)
                {
                    progress.SyncResult = SESyncResult.Failed;
                    // FireComplete is only raised on the exception path; a normal return leaves
                    // completion to the restore service.
                    progress.FireComplete();
                }
            }
            return bRet;
        }


        /// <summary>
        /// 删除备份擦除的数据
        /// </summary>
        /// <returns></returns>
        public bool DelSettingBackupFiles()
        {
            bool bRet = true;
            try
            {

                if (Directory.Exists(SaveDir))
                {
                    // Deletes the whole backup root recursively, including every device's UDID
                    // subfolder, not just the current one; a missing folder still returns true.
                    Directory.Delete(SaveDir, true);
                }

            }
            catch (Exception exp)
            {
                bRet = false;
                Loger.WriteLine("Delete Save Backup Dir failed: " + exp.Message, LogerLevel.Error);
            }
            return bRet;
        }

        /// <summary>
        /// 创建重置iPhone需要的文件
        /// </summary>
        /// <returns></returns>
        private bool CreateResetSettingRes()
        {
            bool bRet = true;
            try
            {



                string dir = Path.Combine(SaveDir, iphonedev.UDID);

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Resource creation depends on the device's major iOS version.
                bRet = COM.EraserHelper.CreateResetRes(dir, iphonedev.OSVersion.Major);

                if (bRet)
                {

                    //针对iOS 7.0的情况，清除safari相关的mbdb记录
                    List<string> domainNames = new List<string>();
                    // Below major version 7 the list stays empty; 7 and 8 add one domain; 9 and
                    // above add five.
                    if (iphonedev.OSVersion.Major >= 7)
                    {
                        domainNames.Add("com.apple.mobilesafari");

                        if (iphonedev.OSVersion.Major >= 9)
                        {
                            domainNames.Add("group.com.apple.notes");
                            domainNames.Add("com.sampledev.app3");
                            domainNames.Add("com.tencent.QQMusic");
                            domainNames.Add("com.JPowerDesigns.videocrop");
                        }
                    }

                    BackupFilesManger backupManger = new BackupFilesManger(iphonedev);
                    // Receives SaveDir, the parent of dir, along with the domain names whose
                    // records are cleared.
                    bRet = backupManger.CreateResetSettingNeedFiles(SaveDir, domainNames.ToArray());
                    if (bRet)
                    {
                        // The result of CreateInfoPlist is ignored; bRet reflects only
                        // CreateResetSettingNeedFiles.
                        backupManger.CreateInfoPlist(dir, true);
                    }
                }
            }
            catch (Exception exp)
            {
                // Logs the whole exception, stack included, rather than only its message.
                Loger.WriteLine("CreateResetSettingRes failed: " + exp, LogerLevel.Error);
                bRet = false;
            }
            return bRet;
        }

        private void DelOtherFiles()
        {
            var fileSystemManger = new FileSystemManger(iphonedev);
            // Only these two root files survive; every other file at the device root is deleted.
            var itunesLockFile = new[] { "/com.apple.itdbprep.postprocess.lock", "/com.apple.itunes.lock_sync" };
            var keptDirs = new[] {
                 "/AirFair", 
                 "/Airlock", 
                 "/ApplicationArchives", 
                 "/DCIM", 
                 "/Downloads", 
                 "/PhotoData",
                 "/Photos",
                 "/PhotoStreamsData",
                 "/PublicStaging", 
                 "/Purchases", 
                 "/Radio", 
                 "/Recordings",
                 "/Safari",
                 "/HighlandPark",
                 "/Podcasts"
          };




            // Only the root's immediate subfolders are checked; each one not in keptDirs is
            // deleted.
            var rootDirs = fileSystemManger.GetDirectories("/");
            // 删除目录在列表以外的数据
            bool notListed = false;
            foreach (var dir in rootDirs)
            {
                notListed = false;
                foreach (var item in keptDirs)
                {
                    // Set before comparing, so a folder stays marked unlisted unless one entry
                    // matches.
                    notListed = true;
                    // exit when found
                    if (dir.ToLower() == item.ToLower())
                    {
                        notListed = false;

                        break;
                    }
                }

                // Not found, Dir path is not in the list
                if (notListed)
                {
                    fileSystemManger.DeleteDirectory(dir, false);
                }
            }

            var devfiles = fileSystemManger.GetFiles("/");
            foreach (var filePath in devfiles)
            {
                notListed = false;
                foreach (var item in itunesLockFile)
                {
                    notListed = true;
                    // exit when found
                    if (filePath.ToLower() == item.ToLower())
                    {
                        notListed = false;

                        break;
                    }
                }

                // Not found
                if (notListed)
                {
                    // Root files are matched the same way as folders: case-insensitive exact
                    // comparison against itunesLockFile.
                    fileSystemManger.DeleteFile(filePath, false);
                }
            }
        }

        
    }
}
