/*
 * Deletes photo content on a device: the iTunes database files and the whole /iTunes_Control
 * folder, then /PhotoData, /Photos and /DCIM. Each photo folder is deleted recursively. If files
 * remain, the delete is retried once with a new FileSystemManger, and failure is recorded if files
 * are still there. A folder that no longer exists is recreated empty. Progress reports 30, 50 and
 * 100 when a progress object is given, and an exception sets ErrorText and returns false.
 */
using System;
using System.IO;
using GALTENEX.Optimization.Tasks;


namespace GALTENEX.Optimization.IOS
{
    using GALTENEX.Optimization.Tasks;
    public class WipePhoto
    {
        private SmartDevice iPhoneDev;
        public WipePhoto(SmartDevice dev)
        {
            this.iPhoneDev = dev;
        }

        public bool DelAllPhoto(ISEProgress progress)
        {
            bool ret = true;
            FileSystemManger filesystem = this.iPhoneDev.FileSystem;
            try
            {
                string PhotoDataDir = "/PhotoData";
                string PhotosDir = "/Photos";
                string DCIMDir = "/DCIM";

                string iTunesCDB = "/iTunes_Control/iTunes/iTunesCDB";
                string iTunesDB = "/iTunes_Control/iTunes/iTunesDB";
                string iTunesMetadataDBDir = "/iTunes_Control";
                // The two database files are deleted one by one before their parent folder is
                // removed recursively; none of these three results is checked.
                filesystem.DeleteFile(iTunesCDB, false);
                filesystem.DeleteFile(iTunesDB, false);
                filesystem.DeleteDirectory(iTunesMetadataDBDir, true);
                filesystem.DeleteDirectory(PhotoDataDir, true);
                // An existing folder with no files sets ret back to true, which can clear a
                // failure recorded for an earlier folder.
                if (filesystem.DirectoryExists(PhotoDataDir))
                {
                    if (filesystem.GetFiles(PhotoDataDir,FileType.File).Length > 0)
                    {
                        // The fresh FileSystemManger made for this retry is also used for every
                        // later folder.
                        filesystem = new FileSystemManger(this.iPhoneDev);
                        filesystem.DeleteDirectory(PhotoDataDir, true);
                        if (filesystem.GetFiles(PhotoDataDir, FileType.File).Length > 0)
                        {
                            ret = false;
                        }
                    }
                    else    // 空目录删除成功
                    {
                        ret = true;
                    }
                }
                else
                {
                    filesystem.CreateDirectory(PhotoDataDir);
                }
                if (progress != null)
                {
                    progress.OnProgress(30);
                }
                filesystem.DeleteDirectory(PhotosDir, true);
                if (filesystem.DirectoryExists(PhotosDir))
                {
                    if (filesystem.GetFiles(PhotosDir, FileType.File).Length > 0)
                    {
                        filesystem = new FileSystemManger(this.iPhoneDev);
                        filesystem.DeleteDirectory(PhotosDir, true);
                        if (filesystem.GetFiles(PhotosDir, FileType.File).Length > 0)
                        {
                            ret = false;
                        }
                    }                    
                    else    // 空目录删除成功
                    {
                        ret = true;
                    }
                }
                else
                {
                    filesystem.CreateDirectory(PhotosDir);
                }
                if (progress != null)
                {
                    progress.OnProgress(50);
                }
                filesystem.DeleteDirectory(DCIMDir, true);
                if (filesystem.DirectoryExists(DCIMDir))
                {
                    if (filesystem.GetFiles(DCIMDir, FileType.File).Length > 0)
                    {
                        filesystem = new FileSystemManger(this.iPhoneDev);
                        filesystem.DeleteDirectory(DCIMDir, true);
                        if (filesystem.GetFiles(DCIMDir, FileType.File).Length > 0)
                        {
                            ret = false;
                        }
                    }                    
                    else    // 空目录删除成功
                    {
                        ret = true;
                    }
                }
                else
                {
                    filesystem.CreateDirectory(DCIMDir);
                }
                if (progress != null)
                {
                    progress.OnProgress(100);
                }
            }
            catch (System.Exception ex)
            {               
                string errmsg = "DelAllPhoto  failed: " + ex.Message;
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
