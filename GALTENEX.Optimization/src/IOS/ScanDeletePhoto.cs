/*
 * Finds photo thumbnails on a connected iOS device that no longer belong to any asset in the
 * device's photo database, and can clear them from the device, the local copy and the backup.
 * StartScanDeletePhoto copies the thumbnail folder and Photos.sqlite (with its -wal and -shm
 * files) into the device's PhotoLibraryPath and reads the asset rows. It then checks the
 * /DCIM/.THMB cache files, the V2 thumbnail folders and the blocks of the largest ithmb format,
 * and reports each orphan through ScanChange. StartClearDeletePhoto does not export anything
 * itself, so it reads the local database and thumbnails left by the last scan. The isCancel flag,
 * Count and MaxIndex are shared across these steps. The other classes are plain holders for
 * deleted contacts, reminders, voice memos, bookmarks and photos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using GALTENEX.Common.Data;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS
{
    class ScanDeletePhoto
    {
        private SmartDevice device;
        private string photoDbPath;
        private string photoDbDevPath = "/PhotoData/Photos.sqlite";

        private string photoDbwalDevPath = "/PhotoData/Photos.sqlite-wal";
        private string photoDbshmDevPath = "/PhotoData/Photos.sqlite-shm";
        private string photoThumbDir = "/PhotoData/Thumbnails";
        /// <summary>
        /// Local folder that receives the exported device thumbnails; the constructor chooses
        /// between two possible layouts under PhotoLibraryPath.
        /// </summary>
        private string photoPcThumbDir;
        /// <summary>
        /// Set by Cancel and checked by every scan loop; StartScanDeletePhoto and
        /// StartClearDeletePhoto reset it, so a cancel before either call has no effect.
        /// </summary>
        private bool isCancel;
        private FileSystemManger fileSystem;
        private ScanContentChangedHandler scanContentChanged;
        /// <summary>
        /// Reset at the start of each scan and incremented once per reported item, so it is both
        /// the event's running number and the scan's return value.
        /// </summary>
        private int Count;
        /// <summary>
        /// Written only by GetExsitArtworkIds, which must run before MaxIndex is passed to
        /// ThumbFormats.RemovedDeletedThumbs.
        /// </summary>
        private int MaxIndex;

        /// <summary>
        /// The thumbnail index is selected as artworkid, and each ithmb block index is matched
        /// against it. Rows with a null file name are excluded here, and ReadPhotoDbInfo also drops
        /// rows whose name comes back empty.
        /// </summary>
        const string selectPhotoInfo = "select ZTHUMBNAILINDEX as artworkid, ZDIRECTORY as dir,  ZFILENAME as filename, DATETIME(ZDATECREATED + 978307200, \"unixepoch\", \"localtime\") as creatTime from ZGENERICASSET "
                                     + " where ZFILENAME is not null";

        /// <summary>
        /// Every file below this device folder counts as a live cache thumbnail only if its path
        /// contains "&lt;last folder of dir&gt;___&lt;filename&gt;" for some asset.
        /// </summary>
        const string CachePath = "/DCIM/.THMB";

        /// <summary>
        /// A live asset is expected to own the subfolder V2/&lt;dir&gt;/&lt;filename&gt;; any other
        /// subfolder is treated as belonging to a deleted photo.
        /// </summary>
        const string V2ThumbPath = "/PhotoData/Thumbnails/V2";

        /// <summary>
        /// Both local paths prefer the top level of PhotoLibraryPath and fall back to a PhotoData
        /// subfolder when the first choice is absent at construction time; they are not rechecked
        /// after CopyThumbFile exports new files.
        /// </summary>
        public ScanDeletePhoto(SmartDevice dev)
        {
            device = dev;
            photoPcThumbDir = System.IO.Path.Combine(device.PhotoLibraryPath, "Thumbnails");
            if (!System.IO.Directory.Exists(photoPcThumbDir))
            {
                photoPcThumbDir = System.IO.Path.Combine(device.PhotoLibraryPath, "PhotoData/Thumbnails");
            }
            photoDbPath = System.IO.Path.Combine(dev.PhotoLibraryPath, "Photos.sqlite");
            if (!System.IO.File.Exists(photoDbPath))
            {
                photoDbPath = System.IO.Path.Combine(dev.PhotoLibraryPath, "PhotoData/Photos.sqlite");
            }

            fileSystem = new FileSystemManger(dev);
        }

        /// <summary>
        /// Order matters: Init comes before any device call, and CopyThumbFile must run before
        /// ReadPhotoDbInfo and ScanDataThumb because both read the fresh local copies. Any
        /// exception is logged and ends the scan, and the count reached so far is returned.
        /// </summary>
        public int StartScanDeletePhoto(ScanContentChangedHandler scanChanged)
        {
            Count = 0;
            Loger.WriteLine("Start Scan Deleted Pixel Photos", LogerLevel.Error);
            try
            {
                isCancel = false;
                scanContentChanged = scanChanged;
                fileSystem.Init();
                CopyThumbFile();

                List<PhotoScanInfo> photolist;
                photolist = ReadPhotoDbInfo();
                ScanCacheThumb(photolist);
                ScanV2Thumb(photolist);
                ScanDataThumb(photolist);
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartScanDeletePhoto failed: " + e, LogerLevel.Error);
                
            }
            Loger.WriteLine(string.Format("Scan Deleted Pixel Photos counts is {0}", Count), LogerLevel.Error);
            return Count;
        }

        /// <summary>
        /// On OS 8.0 and later, bPrivate removes only ithmb blocks whose index matches no asset,
        /// and otherwise deletes the thumbnail files as a whole. Older systems always take the
        /// per-block route. On the newer branch, bRet ends up holding the V2 deletion result, which
        /// replaces the earlier thumbnail result. An exception anywhere returns false.
        /// </summary>
        public bool StartClearDeletePhoto(bool bPrivate = false)
        {
            bool bRet = true;
            Loger.WriteLine("Start Clear Deleted Pixel Photos", LogerLevel.Error);
            try
            {
                fileSystem.Init();
                isCancel = false;
                List<PhotoScanInfo> photolist;
                photolist = ReadPhotoDbInfo();
                // The cache folder is removed on every OS version before any orphan check, so
                // cache thumbnails of live photos go too.
                fileSystem.DeleteDirectory(CachePath, false);
                if (device.OSVersion >= new Version(8, 0))
                {
                    if (bPrivate)
                    {
                        int[] thumbsArtworkIds = GetExsitArtworkIds(photolist);
                        bRet = ThumbFormats.RemovedDeletedThumbs(fileSystem, photoPcThumbDir, MaxIndex, thumbsArtworkIds);
                    }
                    else
                    {
                        bRet = ThumbFormats.DeleteThumbsFiles(fileSystem, photoPcThumbDir);
                    }
                   
                    // Backup thumbnails are overwritten only after the thumbnail step succeeded,
                    // so the backup receives the already cleaned local files.
                    if (bRet)
                    {
                        DeleteBackupThumb(true);
                    }
                    // Orphan V2 folders are listed before anything is deleted, so the same list
                    // drives the device deletion and the backup manifest removal.
                    var thumbv2Dirs = GetDeleteThumbV2Dirs(photolist);
                    bRet = DeleteThumbV2(thumbv2Dirs);
                    if (bRet)
                    {
                        DeleteBackupV2(thumbv2Dirs);
                    }
                }
                else
                {
                    // Before OS 8.0 the whole V2 tree is removed instead of checking folders one
                    // by one.
                    fileSystem.DeleteDirectory(V2ThumbPath, false);
                    // This call also sets MaxIndex, which the next call needs.
                    int[] thumbsArtworkIds = GetExsitArtworkIds(photolist);
                    bRet = ThumbFormats.RemovedDeletedThumbs(fileSystem, photoPcThumbDir, MaxIndex, thumbsArtworkIds);
                    if (bRet)
                    {
                        DeleteBackupThumb(true);
                    }
                }

                //删除缓存文件
                try
                {
                    string localDir = Path.Combine(device.PhotoLibraryPath, "PhotoData/Thumbnails");

                    if (System.IO.Directory.Exists(localDir))
                    {
                        string[] thumbs = System.IO.Directory.GetFiles(localDir);
                        foreach (string strPath in thumbs)
                        {
                            if (strPath.EndsWith(".ithmb") && System.IO.File.Exists(strPath))
                            {
                                System.IO.File.Delete(strPath);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("StartClearDeletePhoto failed: " + ex, LogerLevel.Error);
                bRet = false;
            }

            Loger.WriteLine("End Clear Deleted Pixel Photos", LogerLevel.Error);
            return bRet;
        }

        /// <summary>
        /// Loops stop at their next isCancel check. Items reported after this point carry Cancelled
        /// status, and the call is passed on so running device transfers can stop as well.
        /// </summary>
        public void Cancel()
        {
            isCancel = true;
            if (fileSystem != null)
            {
                fileSystem.Cancel();
            }
        }

        /// <summary>
        /// A V2 folder is listed when no asset matches its path and it still contains files; empty
        /// orphan folders are skipped. A cancel returns the folders collected so far.
        /// </summary>
        private string[] GetDeleteThumbV2Dirs(List<PhotoScanInfo> photolist)
        {
            List<string> list = new List<string>();
            list.Clear();
            string[] dirv2 = fileSystem.GetDirectoriesAllFolder(V2ThumbPath, null);
            if (dirv2 != null && dirv2.Length != 0)
            {
                foreach (var v2dir in dirv2)
                {
                    if (isCancel)
                    {
                        break;
                    }

                    if (!IsFindInThumbV2(v2dir, photolist))
                    {
                        if (fileSystem.GetFiles(v2dir).Length == 0)
                        {
                            continue;
                        }
                        
                        list.Add(v2dir);
                    }
                }
            }
            return list.ToArray();  
        }

        /// <summary>
        /// Deletes the folders in order and stops at the first exception; folders already removed
        /// stay removed and false is returned. A null or empty list returns true.
        /// </summary>
        private bool DeleteThumbV2(string[] delDirs)
        {
            bool bRet = true;
            try
            {
                if (delDirs != null && delDirs.Length != 0)
                {
                    foreach (var item in delDirs)
                    {
                        fileSystem.DeleteDirectory(item, false);
                    }  
                }
            }
            catch (Exception e)
            {
                bRet = false;
                Loger.WriteLine("DeleteThumbV2 failed: " + e, LogerLevel.Error);
            }            
            return bRet;
        }

        /// <summary>
        /// Removes the manifest entries for these device folder paths from the backup stored under
        /// BackupDir/UDID.
        /// </summary>
        private void DeleteBackupV2(string[] delDirs)
        {
            BackupFilesManger.DelFilesInMbdb(System.IO.Path.Combine(device.BackupDir, device.UDID), delDirs);
        }

        /// <summary>
        /// Compares case-insensitively after building the expected path. For example, photoDir
        /// "100APPLE" and photoname "IMG_0001.JPG" give
        /// "/photodata/thumbnails/v2/100apple/img_0001.jpg", which matches the folder
        /// "/PhotoData/Thumbnails/V2/100APPLE/IMG_0001.JPG". A cancel returns false.
        /// </summary>
        private bool IsFindInThumbV2(string v2pathDir, List<PhotoScanInfo> photolist)
        {
            bool bfind = false;
            foreach (PhotoScanInfo item in photolist)
            {
                if (isCancel)
                {
                    bfind = false;
                    break;
                }

                if (("/PhotoData/Thumbnails/V2/" + item.photoDir + "/" + item.photoname).ToLower().Equals(v2pathDir.ToLower()))
                {
                    bfind = true;
                    break;
                }
            }
            return bfind;
        }

        /// <summary>
        /// Returns bare file names, not paths, of the .ithmb files in a local folder; a missing
        /// folder gives an empty list.
        /// </summary>
        private List<string> GetThumbs(string dir)
        {
            var list = new List<string>();
            if (System.IO.Directory.Exists(dir))
            {
                string[] thumbs = System.IO.Directory.GetFiles(dir);
                if (thumbs != null && thumbs.Length != 0)
                {
                    foreach (string filepath in thumbs)
                    {
                        string filename = System.IO.Path.GetFileName(filepath);
                        if (filename.EndsWith(".ithmb") && System.IO.File.Exists(filepath))
                        {
                            list.Add(filename);
                        }
                    }
                }
            }
            return list;
        }
        
        /// <summary>
        /// With bReplace, each local .ithmb file overwrites the backup file whose name
        /// GetBackupFileName derives from CameraRollDomain and
        /// Media/PhotoData/Thumbnails/&lt;name&gt;. Without it, the bare names are removed from the
        /// manifest instead. Callers here always pass true.
        /// </summary>
        private void DeleteBackupThumb(bool bReplace)
        {
            string relativepath = "Media/PhotoData/Thumbnails/";
            string filename = string.Empty;
            string filepath = string.Empty;
            string backupdir = System.IO.Path.Combine(device.BackupDir, device.UDID);
            var list = GetThumbs(photoPcThumbDir);
            

            if (!bReplace)
            {
                BackupFilesManger.DelFilesInMbdb(backupdir, list.ToArray());
                return;
            }
            foreach (var item in list)
            {
                filename = BackupFilesManger.GetBackupFileName("CameraRollDomain", relativepath + item);
                filepath = System.IO.Path.Combine(backupdir, filename);
                System.IO.File.Copy(System.IO.Path.Combine(photoPcThumbDir, item), filepath, true);
            }
        }

        /// <summary>
        /// Negative ids, including the default -1, are skipped. For ids 3, 7 and -1 the result is
        /// [3, 7] and MaxIndex becomes 7; with no valid ids MaxIndex stays 0.
        /// </summary>
        private int[] GetExsitArtworkIds(List<PhotoScanInfo> photolist)
        {
            var ids = new List<int>();
            MaxIndex = 0;
            foreach (var item in photolist)
            {
                if (item.artworkid >= 0)
                {
                    if (item.artworkid > MaxIndex)
                    {
                        MaxIndex = item.artworkid;
                    }
                    ids.Add(item.artworkid);
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// The old local thumbnail folder is deleted first, so files from an earlier scan do not
        /// show up as orphans. The database and its -wal and -shm files are all deleted before
        /// export, because SQLite reads a -wal file next to its database and a stale one would not
        /// match the new export. Local delete errors are ignored.
        /// </summary>
        private void CopyThumbFile()
        {
            try
            {
                if (System.IO.Directory.Exists(photoPcThumbDir))
                {
                    System.IO.Directory.Delete(photoPcThumbDir, true);
                }
            }
            catch
            {
            }
            fileSystem.ExportDirToPC(photoThumbDir, device.PhotoLibraryPath, false);
            //先删除原有文件
            try
            {
                if (System.IO.File.Exists(photoDbPath))
                {
                    System.IO.File.Delete(photoDbPath);
                }
                if (System.IO.File.Exists(photoDbPath + "-wal"))
                {
                    System.IO.File.Delete(photoDbPath + "-wal");
                }
                if (System.IO.File.Exists(photoDbPath + "-shm"))
                {
                    System.IO.File.Delete(photoDbPath + "-shm");
                }
            }
            catch
            { 
            }
            fileSystem.ExportFileToPC(photoDbDevPath, photoDbPath);
            fileSystem.ExportFileToPC(photoDbwalDevPath, photoDbPath + "-wal");
            fileSystem.ExportFileToPC(photoDbshmDevPath, photoDbPath + "-shm");
        }

        /// <summary>
        /// Count rises even after a cancel; the event then carries Cancelled instead of Success,
        /// together with the running count.
        /// </summary>
        private void ScanChange(object item)
        {
            SESyncResult result = SESyncResult.Success;
            if (isCancel)
            {
                result = SESyncResult.Cancelled;
            }
            Count++;
            ScanContentChangedEventArgs eventArgs = new ScanContentChangedEventArgs(item, RecoverDataType.SE_Photos, Count, result);
            if (scanContentChanged != null)
            {
                scanContentChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// If the query fails, the error is logged and the rows collected so far are returned,
        /// possibly none. An empty list makes every cache file, V2 folder and ithmb block look
        /// deleted to the scan.
        /// </summary>
        private List<PhotoScanInfo> ReadPhotoDbInfo()
        {
            List<PhotoScanInfo> photolist = new List<PhotoScanInfo>();
            string filePath = photoDbPath;
            if (!System.IO.File.Exists(filePath))
            {
                filePath = System.IO.Path.Combine(System.IO.Path.Combine(device.PhotoLibraryPath, "PhotoData"), "Photos.sqlite");
            }
            using (SqliteHelper db = new SqliteHelper(filePath))
            {
                try
                {
                    System.Data.DataTable dataTable = db.ExecuteDataTable(selectPhotoInfo);
                    if (dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            if (isCancel)
                            {
                                break;
                            }
                            PhotoScanInfo info = ParsePhotoInfo(row);
                            if (!string.IsNullOrEmpty(info.photoname))
                            {
                                photolist.Add(info);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("ReadPhotoDbInfo failed: " + ex, LogerLevel.Error);
                }
            }
            return photolist;
        }

        /// <summary>
        /// On any read error the name is emptied, so ReadPhotoDbInfo drops the row instead of
        /// keeping partial data.
        /// </summary>
        private PhotoScanInfo ParsePhotoInfo(System.Data.DataRow row)
        {
            PhotoScanInfo result = new PhotoScanInfo();
            try
            {
                result.artworkid = IOSUtils.SafeGetInt(row, "artworkid");
                result.photoDir = IOSUtils.SafeGetStr(row, "dir");
                result.photoname = IOSUtils.SafeGetStr(row, "filename");
                result.createtime = IOSUtils.SafeGetStr(row, "creatTime");
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ParsePhotoInfo failed: " + ex, LogerLevel.Error);
                result.photoname = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Only the last segment of dir is used. Dir "DCIM/100APPLE" with file "IMG_0001.JPG" looks
        /// for "100APPLE___IMG_0001.JPG" anywhere in the cache path.
        /// </summary>
        private bool IsPhotoCacheThumb(string dir, string filename, string cachepath)
        {
            bool bRet = false;
            string directory = string.Empty;
            directory = System.IO.Path.GetFileName(dir);
            string strTmp = string.Format("{0}___{1}", directory, filename);
            if (cachepath.Contains(strTmp))
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// File info is read from the device before the match. An unmatched file is read in full,
        /// decoded as a Bitmap for its icon and reported with its name, modify time, size and
        /// device path. The size is cast from the device value to int.
        /// </summary>
        private void JudgeDeletePhoto(List<PhotoScanInfo> photolist, string cachepath)
        {
            bool bexsit = false;
            string filename = string.Empty;
            string datetime = string.Empty;
            int size = 0;
            DevFileInfo info = new DevFileInfo();
            fileSystem.GetFileInfo(out info, cachepath);
            size = (int)info.Size;
            filename = info.Name;
            datetime = info.ModifyTime.ToString();
            if (photolist != null && photolist.Count > 0)
            {
                foreach (PhotoScanInfo item in photolist)
                {
                    if (isCancel)
                    {
                        break;
                    }
                    if (IsPhotoCacheThumb(item.photoDir, item.photoname, cachepath))
                    {
                        bexsit = true;
                        break;
                    }
                }
            }
            if (!bexsit)
            {
                long readLength;
                DeletedPhoto deletedInfo = new DeletedPhoto(filename, datetime, size, cachepath);
                deletedInfo.Icon = new Bitmap(fileSystem.ReadFile(deletedInfo.Path, out readLength));
                ScanChange(deletedInfo);
            }
        }

        /// <summary>
        /// Each cache file below CachePath, at any depth, is judged separately until a cancel.
        /// </summary>
        private void ScanCacheThumb(List<PhotoScanInfo> photolist)
        {
            string[] files = fileSystem.GetDirectoriesAllFiles(CachePath, null, null);
            if (files != null && files.Length != 0)
            {
                foreach (var path in files)
                {
                    if (isCancel)
                    {
                        break;
                    }

                    JudgeDeletePhoto(photolist, path);
                }
            }
        }

        /// <summary>
        /// Only the format with the largest size, as picked by GetMaxSizeThumb, is checked, so each
        /// deleted photo is reported once rather than once per format. Directory.GetFiles throws if
        /// the local folder is missing, and StartScanDeletePhoto then logs the error.
        /// </summary>
        private void ScanDataThumb(List<PhotoScanInfo> photolist)
        {
            var files = Directory.GetFiles(photoPcThumbDir);
            ThumbFormat[] thumbFormats = ThumbFormats.GetThumbFormats(files);
            if (thumbFormats != null && thumbFormats.Length != 0)
            {
                ThumbFormat mostSizeThumbFormat = ThumbFormats.GetMaxSizeThumb(photoPcThumbDir, thumbFormats);              
                JudgeDeleteThumb(mostSizeThumbFormat, photolist);
            }
        }

        /// <summary>
        /// Every file in an orphan V2 folder is reported, each read from the device and decoded as
        /// a Bitmap.
        /// </summary>
        private void ShowScanDeleteThumb(string[] filepaths)
        {
            if (filepaths != null && filepaths.Length != 0)
            {
                foreach (string path in filepaths)
                {
                    if (isCancel)
                    {
                        break;
                    }

                    long size;
                    string filename = System.IO.Path.GetFileName(path);
                    DevFileInfo info;
                    fileSystem.GetFileInfo(out info, path);
                    DeletedPhoto deletedInfo = new DeletedPhoto(filename, info.ModifyTime.ToString(), (int)info.Size, path);
                    deletedInfo.Icon = new Bitmap(fileSystem.ReadFile(deletedInfo.Path, out size));
                    ScanChange(deletedInfo);
                }
            }
        }

        private void JudgeThumbV2(string v2pathDir, List<PhotoScanInfo> photolist)
        {

            if (!IsFindInThumbV2(v2pathDir, photolist))
            {
                string[] files = fileSystem.GetFiles(v2pathDir);
                if (files != null && files.Length != 0)
                {
                    ShowScanDeleteThumb(files);
                }
            }
        }

        private void ScanV2Thumb(List<PhotoScanInfo> photolist)
        {
            string[] dirv2 = fileSystem.GetDirectoriesAllFolder(V2ThumbPath, null);
            if (dirv2 != null && dirv2.Length != 0)
            {
                foreach (var v2dir in dirv2)
                {
                    if (isCancel)
                    {
                        break;
                    }

                    JudgeThumbV2(v2dir, photolist);
                }
            }

        }

        /// <summary>
        /// Uses the local file named after FormatPath and falls back to ResolutionPath. Each block
        /// index from 0 to nblock-1 that matches no artworkid is decoded into a photo named
        /// "_&lt;index&gt;.jpg"; for example, block 5 becomes "_5.jpg". Its size is the format's
        /// BlockLength, and its date comes from a default DateTime, not from the file. A block is
        /// reported only if a Bitmap was built. The inner try lets one bad block fail without
        /// stopping the rest.
        /// </summary>
        private void JudgeDeleteThumb(ThumbFormat item, List<PhotoScanInfo> photolist)
        {
            try
            {
                var dataPath = System.IO.Path.Combine(photoPcThumbDir, System.IO.Path.GetFileName(item.FormatPath));
                if (!System.IO.File.Exists(dataPath))
                {
                    dataPath = System.IO.Path.Combine(photoPcThumbDir, System.IO.Path.GetFileName(item.ResolutionPath));
                }
                int nblock = ThumbFormats.GetThumnailCount(item, dataPath); ;
                for (int i = 0; i < nblock; ++i)
                {
                    try
                    {
                        if (!IsExsitThumb(i, photolist))
                        {
                            string name = String.Format("_{0}.jpg", i);
                            DateTime datetime = new DateTime();
                            datetime = datetime.ToUniversalTime();
                            DeletedPhoto photo = new DeletedPhoto(name, datetime.ToString());
                            Stream stream = new MemoryStream();
                            if (ThumbFormats.CreateThumnail(stream, item, dataPath, i))
                            {

                                photo.Icon = new Bitmap(stream);
                            }
                            photo.Size = item.BlockLength;

                            if (photo.Icon != null)
                            {
                                ScanChange(photo);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("JudgeDeleteThumb CreateThumnail failed: " + ex, LogerLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("JudgeDeleteThumb failed: " + ex, LogerLevel.Error);
            }
        }

        /// <summary>
        /// A linear search, so checking all blocks costs the block count times the asset count.
        /// </summary>
        private bool IsExsitThumb(int nIndex, List<PhotoScanInfo> photolist)
        {
            bool exist = false;
            foreach (PhotoScanInfo item in photolist)
            {
                if (item.artworkid == nIndex)
                {
                    exist = true;
                    break;
                }
            }
            return exist;
        }


    }

    /// <summary>
    /// artworkid starts at -1 to mark a row with no thumbnail index; Icon is never set by the code
    /// here.
    /// </summary>
    public class PhotoScanInfo
    {
        public string photoname;
        public string photoDir;
        public int artworkid;
        public string createtime;
        public Bitmap Icon;

        public PhotoScanInfo()
        {
            Icon = null;
            artworkid = -1;
        }
    }

    class DeletedContact : IDeletedContact
    {
        public DeletedContact(string firstName, string middleName, string lastName, string company, string phones, string emails, int phoneCount, int emailCount)
        {
            FirstName = firstName;
            MiddleName = middleName;
            LastName = lastName;
            Company = company;
            Phones = phones;
            Emails = emails;
            this.PhonesCount = phoneCount;
            this.EmailsCount = emailCount;
            
        }

        public int PhonesCount { get; set; }
        public int EmailsCount { get; set; }

      

        public string FirstName
        {
            get;
            set;
        }
        public string MiddleName
        {
            get;
            set;
        }
        public string LastName
        {
            get;
            set;
        }
        public string Company
        {
            get;
            set;
        }

        /// <summary>
        /// Joins last, middle and first name in that order, skipping empty parts. LastName "Doe"
        /// with FirstName "Jan" gives "Doe Jan"; a last name alone keeps its trailing space, as
        /// "Doe ".
        /// </summary>
        public string ShowName
        {
            get
            {
                string name = string.Empty;
                if (!string.IsNullOrEmpty(LastName))
                {
                    name = LastName + " ";
                }
                if (!string.IsNullOrEmpty(MiddleName))
                {
                    name += MiddleName + " ";
                }
                if (!string.IsNullOrEmpty(FirstName))
                {
                    name += FirstName;
                }
                return name;
            }
        }

        public string Phones
        {
            get;
            set;
        }
        public string Emails
        {
            get;
            set;
        }
    }

    /// <summary>
    /// IsReminder and ShowDefaultList are not set by the constructor and start as false.
    /// </summary>
    class DeletedCalendarReminder : IDeletedCalendarReminder
    {
        public DeletedCalendarReminder(string title, string startTime, string endTime, string note, string createTime, string list, string location)
        {
            Title = title;
            StartTime = startTime;
            EndTime = endTime;
            Note = note;
            CreateTime = createTime;
            List = list;
            Location = location;
        }

        public string Title
        {
            get;
            set;
        }
        public string StartTime
        {
            get;
            set;
        }
        public string EndTime
        {
            get;
            set;
        }

        public string Note { get; set; }

        public string List { get; set; }
        public string CreateTime { get; set; }

        public string Location { get; set; }

        public bool IsReminder { get; set; }

        private bool showDefaultList;

        public bool ShowDefaultList
        {
            get { return showDefaultList; }
            set { showDefaultList = value; }
        }
    }

    class DeletedVoiceMemo : IDeletedVoiceMemo
    {
        public DeletedVoiceMemo(string title, DateTime time, double duration)
        {
            Title = title;
            CreateTime = time;
            Duration = duration;
        }

        public string Title
        {
            get;
            set;
        }
        public DateTime CreateTime
        {
            get;
            set;
        }
        public double Duration
        {
            get;
            set;
        }
    }

    class DeletedSafariBookMark : IDeletedSafariBookMark
    {
        public DeletedSafariBookMark(string name, string url, string foldername)
        {
            Name = name; Url = url; FolderName = foldername;
        }
        public string Name
        {
            get;
            set;
        }
        public string Url
        {
            get;
            set;
        }
        public string FolderName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Both constructors set nIndex to -1 and Icon to null. The two-argument form is used for ithmb
    /// blocks, which have no device path; the four-argument form is used for device files and adds
    /// their size and path.
    /// </summary>
    class DeletedPhoto : IDeletedPhoto
    {
        public DeletedPhoto(string name, string dt)
        {
            Name = name;
            Date = dt;
            nIndex = -1;
            Icon = null;
        }

        public DeletedPhoto(string name, string dt, int size, string path):this(name,dt)
        {
            Size = size;
            Path = path;
        }

        public string Name
        {
            get;
            set;
        }
        public string Date
        {
            get;
            set;
        }
        public int Size
        {
            get;
            set;
        }
        public string Path
        {
            get;
            set;
        }

        public int nIndex
        {
            get;
            set;
        }

        public Bitmap Icon
        {
            get;
            set;
        }
    }
}
