/*
 * Deletes media and media-sync content on a device through its FileSystemManger. It removes the
 * iTunes database files, the music, artwork and sync folders, loose files in
 * iTunes_Control/iTunes, and the Podcasts and Purchases folders. The iTunes_Control/iTunes,
 * Podcasts and Purchases folders are created again if they no longer exist afterwards. Progress
 * goes to 50, 70 and 100 when a progress object is given. The result becomes false when a retried
 * delete of Podcasts or Purchases fails, or when an exception is thrown, which also stores the
 * message on the progress.
 */
using System;
using System.IO;
using System.Threading;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    using GALTENEX.Optimization.Tasks;
    using System.Threading;
    public class WipeMedia
    {
        private SmartDevice iPhoneDev;
        public WipeMedia(SmartDevice dev)
        {
            this.iPhoneDev = dev;
        }

        public bool DelAllMedia(ISEProgress progress)
        {
            bool ret = true;
            FileSystemManger filesystem = this.iPhoneDev.FileSystem;
            try
            {
                // When available disk is zero or less, ws_wipedata is removed first so the device
                // has free space again.
                if (this.iPhoneDev.GetAvailableDisk() <= 0)
                {
                    filesystem.DeleteDirectory("ws_wipedata", true);
                }

                string iTunesCDB = "iTunes_Control/iTunes/iTunesCDB";
                string iTunesDB = "iTunes_Control/iTunes/iTunesDB";
                // If the first delete fails, a new FileSystemManger is created and the delete is
                // retried once after a second; the retry's result is not checked.
                if (!filesystem.DeleteFile(iTunesCDB, false))
                {
                    filesystem = new FileSystemManger(this.iPhoneDev);
                    Thread.Sleep(1000);
                    filesystem.DeleteFile(iTunesCDB, false);
                }
                filesystem.DeleteFile(iTunesDB, false);


                string MusicDir = "iTunes_Control/Music";
                filesystem.DeleteDirectory(MusicDir, true);

                string ArtworkDir = "iTunes_Control/Artwork";
                filesystem.DeleteDirectory(ArtworkDir, true);

                string iTunesArtworkDir = "iTunes_Control/iTunes/Artwork";
                filesystem.DeleteDirectory(iTunesArtworkDir, true);

                string iTunesSyncDir = "iTunes_Control/Sync";
                filesystem.DeleteDirectory(iTunesSyncDir, true);

                string iTunesFilesDir = "iTunes_Control/iTunes";
                if (filesystem.DirectoryExists(iTunesFilesDir))
                {
                    // Only top-level files are removed, and any file whose path contains .sidf is
                    // kept.
                    string[] files = filesystem.GetFiles(iTunesFilesDir, FileType.File);
                    if (files.Length > 0)
                    {
                        foreach (string fileItem in files)
                        {
                            if (!fileItem.Contains(".sidf"))
                            {
                                filesystem.DeleteFile(fileItem, false);
                            }
                        }
                    }
                    else
                    {  // 空目录删除成功
                        ret = true;
                    }
                }
                else  // 目录不存在，则创建
                {
                    filesystem.CreateDirectory(iTunesFilesDir);                   
                }

                if (progress != null)
                {
                    progress.OnProgress(50);
                }

                string PodcastsDir = "/Podcasts";
                filesystem.DeleteDirectory(PodcastsDir, true);
                // If the folder still exists and holds files, a new FileSystemManger retries the
                // delete and its result is ANDed into ret. An existing empty folder sets ret back
                // to true.
                if (filesystem.DirectoryExists(PodcastsDir))
                {
                    if (filesystem.GetFiles(PodcastsDir, FileType.File).Length > 0)
                    {
                        filesystem = new FileSystemManger(this.iPhoneDev);
                        ret = filesystem.DeleteDirectory(PodcastsDir, true) && ret;
                    }
                    else
                    {  // 空目录删除成功
                        ret = true;
                    }
                }
                else
                {
                    filesystem.CreateDirectory(PodcastsDir);
                }

                if (progress != null)
                {
                    progress.OnProgress(70);
                }

                string PurchasesDir = "/Purchases";
                filesystem.DeleteDirectory(PurchasesDir, true);
                if (filesystem.DirectoryExists(PurchasesDir))
                {
                    if (filesystem.GetFiles(PurchasesDir, FileType.File).Length > 0)
                    {
                        filesystem = new FileSystemManger(this.iPhoneDev);
                        ret = filesystem.DeleteDirectory(PurchasesDir, true) && ret;
                    }
                    else
                    {  // 空目录删除成功
                        ret = true;
                    }
                }
                else
                {
                    filesystem.CreateDirectory(PurchasesDir);
                }

                if (progress != null)
                {
                    progress.OnProgress(100);
                }           
            }
            catch (System.Exception ex)
            {
                string errmsg = "DelAllMedia failed: " + ex.Message;
                if (progress != null)
                {
                    progress.ErrorText = errmsg;
                }
                Loger.WriteLine(errmsg, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }
    }
}
