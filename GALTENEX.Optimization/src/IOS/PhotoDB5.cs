using System;
using System.IO;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// The photo library database of the backup (Photos.sqlite, 12b144c0bd44f2b3dffd9186d3f9c05b917cee25
    /// in BackupDir/UDID), which the restore writes to the device: changes are made on a working copy
    /// that EndWrite puts in place.
    /// </summary>
    internal class PhotoDB5 : IDisposable
    {
        private SmartDevice device;
        private string dbPath;
        private string dbCopyPath;
        private PhotoDao photoDao;

        public PhotoDB5(SmartDevice device)
        {
            this.device = device;
            this.dbPath = BackupFilesManger.GetBackupFilePath(Path.Combine(device.BackupDir, device.UDID), "12b144c0bd44f2b3dffd9186d3f9c05b917cee25");
            this.dbCopyPath = this.dbPath + "_copy";
            this.photoDao = new PhotoDao(this.dbPath, this.dbCopyPath, device.OSVersion,
                AlbumCategory.Camera | AlbumCategory.Stream | AlbumCategory.Library);
        }

        /// <summary>
        /// Makes the working copy (from the database, or keeps an existing copy
        /// when copySource is false).
        /// </summary>
        public bool BeginWrite(bool copySource)
        {
            if (!File.Exists(this.dbPath))
            {
                return false;
            }
            try
            {
                if (copySource || !File.Exists(this.dbCopyPath))
                {
                    File.Copy(this.dbPath, this.dbCopyPath, true);
                }
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, false, "Copy PhotoDB File");
                return false;
            }
        }

        /// <summary>
        /// Puts the working copy in place when overwrite and deletes the files of the deleted
        /// photos on the device ("Media/" paths are relative to the media partition too).
        /// </summary>
        public bool EndWrite(bool overwrite, string[] deletedFiles)
        {
            bool result = true;
            try
            {
                if (overwrite && File.Exists(this.dbCopyPath))
                {
                    File.Copy(this.dbCopyPath, this.dbPath, true);
                    foreach (string file in deletedFiles)
                    {
                        string path = file.StartsWith("Media/") ? file.Substring("Media/".Length) : file;
                        if (!string.IsNullOrEmpty(path))
                        {
                            this.device.FileSystem.DeleteFile(path, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, false, "Copy PhotoDB File To Src");
                result = false;
            }
            this.DeleteCopy();
            return result;
        }

        public PhotoInfo5[] GetAllPhotos()
        {
            return this.photoDao.GetAllPhotos();
        }

        public bool ClearPhotos()
        {
            return this.photoDao.ClearPhotos();
        }

        /// <summary>
        /// Deletes a photo from the working copy; one step of progress.
        /// </summary>
        public bool DeletePhoto(int id, ISEProgress progress)
        {
            bool result = this.photoDao.DeletePhoto(id);
            if (progress != null)
            {
                progress.FireComplete();
            }
            return result;
        }

        public int GetPhotoId(string name, string dir)
        {
            return this.photoDao.GetPhotoId(name, dir);
        }

        /// <summary>
        /// Deletes the journal files beside the database, which would replay its earlier
        /// state over the changed database.
        /// </summary>
        public void DeleteChangesFiles()
        {
            foreach (string suffix in new string[] { "-wal", "-shm", "-journal" })
            {
                if (File.Exists(this.dbPath + suffix))
                {
                    File.Delete(this.dbPath + suffix);
                }
            }
        }

        public void Dispose()
        {
            this.DeleteCopy();
        }

        private void DeleteCopy()
        {
            try
            {
                if (File.Exists(this.dbCopyPath))
                {
                    File.Delete(this.dbCopyPath);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(e, false, "Delete PhotoDB copy");
            }
        }
    }
}
