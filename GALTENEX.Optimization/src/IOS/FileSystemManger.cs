/*
 * Copies files and folder trees between the PC and an iOS device through AppleMobileDeviceAPI
 * calls on the inherited AfcHandle, lists and prunes device folders, and overwrites device files
 * with generated fill data. The import methods remove the device target, open it write-only, and
 * stream it in MaxWirte-sized chunks. The export methods read chunks until a read errors, returns
 * nothing, or StopWrite is raised. Init and Cancel flip the bCancel field and the inherited
 * stop-write flag together, and the recursive walkers and copy loops poll one flag or the other to
 * stop early. The progress overloads push percentages into an ISEProgress, and most of them hold
 * the value under 99.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GALTENEX.Optimization.IOS.COM;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization.IOS;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// 增加smartfilesystem功能和接口
    /// </summary>
    public class FileSystemManger : SmartFileSystem
    {
        /// <summary>
        /// Set by Cancel and cleared by Init. Only GetDirectoriesAllFolder and WriteFile's chunk
        /// loop read it; the other loops poll the inherited StopWrite instead.
        /// </summary>
        bool bCancel = false;
        /// <summary>
        /// The device is passed straight to the base class, which supplies AfcHandle, MaxWirte and
        /// the listing helpers used below.
        /// </summary>
        public FileSystemManger(SmartDevice dev) : base(dev) { }

        /// <summary>
        /// Clears both stop flags so a cancelled instance can be used again. WriteFile calls this
        /// itself, so a Cancel issued before WriteFile starts has no effect on that call.
        /// </summary>
        public void Init()
        {
            this.bCancel = false;
            this.SetStopWriteFile(false);
        }

        /// <summary>
        /// Raises both stop flags. Running loops see them at their next check, so the chunk or file
        /// in progress finishes before the loop exits.
        /// </summary>
        public void Cancel()
        {
            this.bCancel = true;
            this.SetStopWriteFile(true);
        }

        #region deleteDir


        /// <summary>
        /// 删除目录之外的所有的空目录，不存在递归调用，也不存在删除非空目录
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="extDirs"></param>
        /// <returns></returns>
        public bool DeleteEmptyDirectory(string directory, string[] extDirs = null)
        {
            // ret is never changed, so the method returns true. When no file exists anywhere below
            // the directory, the directory is deleted unless it is in extDirs, and the method
            // returns at once. Otherwise it recurses into each direct child. Example: /A holds an
            // empty /A/B and a file in /A/C. Then /A is kept, /A/B is deleted, and /A/C is kept.
            bool ret = true;

            // Called without extDirs or filetypes, so every file in the subtree counts and any
            // file at any depth keeps this directory.
            string[] allFiles = GetDirectoriesAllFiles(directory);
            if (allFiles.Length == 0)
            {
                bool bDel = true;
                if (extDirs != null && extDirs.Length > 0)
                {
                    foreach (string i in extDirs)
                    {
                        // This is a whole-path match ignoring case. GetDirectoriesAllFolder and
                        // GetDirectoriesAllFiles use a substring match instead.
                        if (i.ToLower() == directory.ToLower())
                        {
                            bDel = false;
                            break;
                        }
                    }
                }

                if (bDel)
                {
                    DeleteDirectory(directory, true);
                }

                // The return is needed here because the child folders hold no files and were
                // removed with this directory.
                return ret;
            }

            // Reached only when some file exists below; each child is checked on its own, so empty
            // siblings of non-empty folders still get removed.
            string[] chidlrendir = GetDirectories(directory);
            if (chidlrendir != null && chidlrendir.Length > 0)
            {
                foreach (string chilren in chidlrendir)
                {
                    DeleteEmptyDirectory(chilren, extDirs);
                }
            }

            return ret;
        }


        /// <summary>
        /// 得到dirpath目录下的子目录，递归，排除目录列表
        /// </summary>
        /// <param name="dirpath"></param>
        /// <param name="extDirs"></param>
        /// <returns></returns>
        public string[] GetDirectoriesAllFolder(string dirpath, string[] extDirs = null)
        {
            // Builds a depth-first, pre-order list in which each folder comes just before its own
            // descendants. A folder is skipped, with its whole subtree, when its lower-cased path
            // contains any extDirs entry. For example, the entry "cache" also skips
            // "/Library/Caches". When bCancel is raised, the folders collected so far are
            // returned.
            List<string> folderpath = new List<string>();
            folderpath.Clear();

            string[] folders = GetDirectories(dirpath);
            foreach (string folder in folders)
            {
                if (bCancel)
                {
                    break;
                }

                if (extDirs != null) //判断是否要排除此文件
                {
                    bool bIgore = false;
                    foreach (string ext in extDirs)
                    {
                        if (folder.ToLower().Contains(ext.ToLower()))
                        {
                            bIgore = true;
                            break;
                        }
                    }
                    if (bIgore)
                    {
                        continue;
                    }
                }

                folderpath.Add(folder);


                // The recursive call gets the same extDirs, so exclusions apply at every depth.
                folderpath.AddRange(GetDirectoriesAllFolder(folder, extDirs));
            }

            return folderpath.ToArray();
        }

        /// <summary>
        /// 得到dirpath目录下的子目录，递归，排除目录列表,空目录也查询到
        /// </summary>
        /// <param name="dirpath"></param>
        /// <param name="extDirs"></param>
        /// <returns></returns>
        public string[] GetDirectoriesAllFiles(string directory, string[] extDirs = null, string[] filetypes = null)
        {
            // Returns file paths only, never folder paths, for the directory and all non-excluded
            // subfolders. Folders are excluded by the same case-insensitive substring test as in
            // GetDirectoriesAllFolder. A null filetypes keeps every file. A non-null filetypes
            // keeps a file only when its extension equals an entry, ignoring case. An empty array
            // keeps nothing.
            List<string> Files = new List<string>();
            Files.Clear();

            // Files and folders come from two separate GetFiles calls with different FileType
            // values, so the two loops below handle each kind on its own.
            string[] direct = GetFiles(directory, FileType.File);
            if (filetypes != null)
            {
                foreach (string file in direct)
                {
                    // StopWrite is checked per file only when filtering. Without filetypes the
                    // whole listing is added in one step.
                    if (this.StopWrite)
                    {
                        break;
                    }

                    bool bIsTypes = false;
                    // Path.GetExtension includes the leading dot, so entries must look like
                    // ".jpg". For "IMG.JPG" it gives ".JPG", which matches ".jpg".
                    string ext = Path.GetExtension(file);

                    foreach (string filetype in filetypes)
                    {
                        // A file without an extension breaks out with bIsTypes still false, so it
                        // is never kept by a type filter.
                        if (string.IsNullOrEmpty(ext))
                        {
                            break;
                        }

                        if (filetype.ToLower() == ext.ToLower())
                        {
                            bIsTypes = true;
                            break;
                        }
                    }

                    if (bIsTypes)
                    {
                        Files.Add(file);
                    }
                }
            }
            else
            {
                if (direct.Length > 0)
                {
                    Files.AddRange(direct);
                }
            }

            string[] folders = GetFiles(directory, FileType.Folder);
            foreach (string folder in folders)
            {
                // A stop here returns what was gathered so far, and each level of the recursion
                // stops the same way.
                if (this.StopWrite)
                {
                    break;
                }
                if (extDirs != null) //判断是否要排除此文件
                {
                    bool bIgore = false;
                    foreach (string ext in extDirs)
                    {
                        if (folder.ToLower().Contains(ext.ToLower()))
                        {
                            bIgore = true;
                            break;
                        }
                    }
                    if (bIgore)
                    {
                        continue;
                    }
                }
                string[] folderFiles = GetDirectoriesAllFiles(folder, extDirs, filetypes);
                if (folderFiles.Length > 0)
                {
                    Files.AddRange(folderFiles);
                }
            }

            return Files.ToArray();
        }
        #endregion deleteDir


        #region import
        /// <summary>
        /// 写PC端的文件到设备
        /// </summary>
        /// <param name="PCpath"></param>
        /// <param name="Savepath"></param>
        /// <returns></returns>
        public bool ImportFileToDev(string PCpath, string Savepath, long npersize, ISEProgress progress)
        {
            // Removes any file at Savepath, opens it write-only, and copies the PC file in chunks.
            // It returns false when the open or a write fails, or when any exception is caught.
            // Progress is raised after each chunk by the remaining byte count divided by npersize,
            // but only while the reported value is below 95. Early chunks therefore add more than
            // later ones. Example: a 10 MB file with npersize 5 MB adds 2 at first, then 1, then 0
            // once less than 5 MB remain. A zero npersize throws, and the catch returns false.
            bool bSuccess = true;
            long Handle = 0;
            long size = 0;
            long filelen = 0;

            try
            {
                byte[] Dpath = System.Text.Encoding.UTF8.GetBytes(Savepath);
                // Removing first means the write-only open starts from a new, empty file even when
                // something was already at that path.
                AppleMobileDeviceAPI.AFCRemovePath(this.AfcHandle, Dpath);
                if (AppleMobileDeviceAPI.AFCFileRefOpen(this.AfcHandle, Dpath, (int)EAfcOperationModes.eAFC_FOPEN_WRONLY, 0, out Handle) != 0)
                {
                    return false;
                }

                // FileMode.Open without a FileAccess asks for read-write access. A read-only PC
                // file therefore throws here and the method returns false through the catch.
                FileStream Ws = new FileStream(PCpath, FileMode.Open);
                filelen = Ws.Length;
                // The flag only controls logging. The same log line is written once more after
                // every chunk.
                bool bAbove2GB = false;
                if (Ws.Length > int.MaxValue)
                {
                    bAbove2GB = true;
                    Loger.WriteLine("ImportFileToDev file size is above 2GB,please wait ..... " + PCpath);
                }
                byte[] Buffer = new byte[MaxWirte];
                int nRign = MaxWirte;
                while (Ws.Position < Ws.Length)
                {
                    // filelen holds the bytes still unsent. While more than one buffer remains, a
                    // full MaxWirte chunk is read; then only the remainder is read. Example: if
                    // MaxWirte were 4096 and the file 10,000 bytes, the writes would be 4096, 4096
                    // and 1808.
                    if (filelen > MaxWirte)
                    {
                        Ws.Read(Buffer, 0, MaxWirte);
                        nRign = MaxWirte;
                    }
                    else
                    {
                        Ws.Read(Buffer, 0, (int)filelen);
                        nRign = (int)filelen;
                    }

                    if (AppleMobileDeviceAPI.AFCFileRefWrite(this.AfcHandle, Handle, Buffer, nRign) != 0)
                    {
                        return false;
                    }

                    // size is worked out from the remaining bytes, before filelen is reduced for
                    // this chunk.
                    size = filelen / npersize;
                    if (progress.ProgressPercentage < 95)
                    {
                        progress.OnProgress(progress.ProgressPercentage + (int)size);
                    }

                    Ws.Seek(Ws.Position, SeekOrigin.Begin);
                    filelen -= nRign;

                    if (bAbove2GB)
                    {
                        Loger.WriteLine("ImportFileToDev file size is above 2GB,please wait ..... " + PCpath);
                    }
                }
                Ws.Flush();
                Ws.Close();
                // The device handle is closed only after the loop finishes normally. The early
                // returns above skip this step.
                AppleMobileDeviceAPI.AFCFileRefClose(this.AfcHandle, Handle);

            }
            catch (Exception ex)
            {
                Loger.WriteLine("ImportFileToDev failed: " + ex.Message);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// 把字节数组写入到设备中
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="Savepath"></param>
        /// <returns></returns>
        public bool ImportFileToDev(byte[] bySrc, string Savepath)
        {
            // Copies a byte array to a new device file at Savepath in MaxWirte chunks. A null or
            // empty array returns true before the device is touched, so a file already at Savepath
            // is left as it was. A failed write stops the loop and returns false, but the handle
            // is still closed.
            bool bSuccess = true;
            long Handle = 0;
            if (bySrc == null || bySrc.Length == 0)
            {
                Loger.WriteLine("ImportFileToDev bySrc length is 0");
                return true;
            }

            try
            {
                byte[] Dpath = System.Text.Encoding.UTF8.GetBytes(Savepath);
                AppleMobileDeviceAPI.AFCRemovePath(this.AfcHandle, Dpath);
                if (AppleMobileDeviceAPI.AFCFileRefOpen(this.AfcHandle, Dpath, (int)EAfcOperationModes.eAFC_FOPEN_WRONLY, 0, out Handle) != 0)
                {
                    return false;
                }

                // filelen counts the bytes not yet copied, and nIndex is the offset of the next
                // chunk in bySrc; both advance by nRign after each write.
                long filelen = bySrc.Length;
                int nRign = MaxWirte;
                int nIndex = 0;
                byte[] Buffer = new byte[MaxWirte];
                while (nIndex < bySrc.Length)
                {
                    if (filelen > MaxWirte)
                    {
                        Array.Copy(bySrc, nIndex, Buffer, 0, MaxWirte);
                        // Buffer.Length equals MaxWirte, so a full chunk is sent.
                        nRign = Buffer.Length;
                    }
                    else
                    {
                        // The last chunk copies only the remainder into the front of the reused
                        // buffer, and only nRign bytes of it are written.
                        Array.Copy(bySrc, nIndex, Buffer, 0, filelen);
                        nRign = (int)filelen;
                    }

                    if (AppleMobileDeviceAPI.AFCFileRefWrite(this.AfcHandle, Handle, Buffer, nRign) != 0)
                    {
                        bSuccess = false;
                        break;
                    }

                    nIndex += nRign;
                    filelen -= nRign;
                }

                AppleMobileDeviceAPI.AFCFileRefClose(this.AfcHandle, Handle);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ImportFileToDev failed: " + ex.Message);
                bSuccess = false;
            }
            finally
            {
                // Runs on every exit path, including the early false return after a failed open.
                GC.Collect();
            }

            return bSuccess;
        }

        /// <summary>
        /// 把字节数组写入到设备中
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="Savepath"></param>
        /// <returns></returns>
        public bool ImportFileToDev(Stream fs, string Savepath)
        {
            // Streams fs to a new device file at Savepath. fs must be seekable, because Length and
            // Position are read. A non-seekable stream throws, and the catch returns false. The
            // finally block flushes and closes fs on every path, including a failed open, so the
            // caller cannot use the stream afterwards.
            bool bSuccess = true;
            long Handle = 0;

            try
            {
                byte[] Dpath = System.Text.Encoding.UTF8.GetBytes(Savepath);
                AppleMobileDeviceAPI.AFCRemovePath(this.AfcHandle, Dpath);
                if (AppleMobileDeviceAPI.AFCFileRefOpen(this.AfcHandle, Dpath, (int)EAfcOperationModes.eAFC_FOPEN_WRONLY, 0, out Handle) != 0)
                {
                    return false;
                }

                // filelen starts from the full Length and is reduced by each chunk, so the chunk
                // sizes assume reading starts at position zero.
                long filelen = fs.Length;
                int nRign = MaxWirte;

                byte[] Buffer = new byte[MaxWirte];
                while (fs.Position < fs.Length)
                {
                    if (filelen > MaxWirte)
                    {
                        fs.Read(Buffer, 0, MaxWirte);
                        nRign = Buffer.Length;
                    }
                    else
                    {
                        fs.Read(Buffer, 0, (int)filelen);
                        nRign = (int)filelen;
                    }

                    if (AppleMobileDeviceAPI.AFCFileRefWrite(this.AfcHandle, Handle, Buffer, nRign) != 0)
                    {
                        bSuccess = false;
                        break;
                    }

                    fs.Seek(fs.Position, SeekOrigin.Begin);
                    filelen -= nRign;
                }

                AppleMobileDeviceAPI.AFCFileRefClose(this.AfcHandle, Handle);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ImportFileToDev failed: " + ex.Message);
                bSuccess = false;
            }
            finally
            {
                fs.Flush();
                fs.Close();
                GC.Collect();
            }

            return bSuccess;
        }

        /// <summary>
        /// Same as the progress overload, but the source file is opened read-only inside a using
        /// block and no progress is reported. A failed write breaks out with false, and the device
        /// handle is still closed after the loop.
        /// </summary>
        public bool ImportFileToDev(string PCpath, string Savepath)
        {
            bool bSuccess = true;
            long Handle = 0;

            try
            {
                byte[] Dpath = System.Text.Encoding.UTF8.GetBytes(Savepath);
                AppleMobileDeviceAPI.AFCRemovePath(this.AfcHandle, Dpath);
                if (AppleMobileDeviceAPI.AFCFileRefOpen(this.AfcHandle, Dpath, (int)EAfcOperationModes.eAFC_FOPEN_WRONLY, 0, out Handle) != 0)
                {
                    return false;
                }

                using (FileStream Ws = new FileStream(PCpath, FileMode.Open, FileAccess.Read))
                {
                    long filelen = Ws.Length;
                    int nRign = MaxWirte;

                    byte[] Buffer = new byte[MaxWirte];
                    while (Ws.Position < Ws.Length)
                    {
                        if (filelen > MaxWirte)
                        {
                            Ws.Read(Buffer, 0, MaxWirte);
                            nRign = Buffer.Length;
                        }
                        else
                        {
                            Ws.Read(Buffer, 0, (int)filelen);
                            nRign = (int)filelen;
                        }

                        if (AppleMobileDeviceAPI.AFCFileRefWrite(this.AfcHandle, Handle, Buffer, nRign) != 0)
                        {                            
                            bSuccess = false;
                            break;
                        }

                        Ws.Seek(Ws.Position, SeekOrigin.Begin);
                        filelen -= nRign;
                    }

                    Ws.Flush();
                    Ws.Close();
                    AppleMobileDeviceAPI.AFCFileRefClose(this.AfcHandle, Handle);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ImportFileToDev failed: " + ex.Message);
                bSuccess = false;
            }
            finally
            {
                GC.Collect();
            }

            return bSuccess;
        }

        public bool ImportDirToDev(string PCDir, string SaveDir)
        {
            // Copies PCDir into SaveDir one level at a time: first the files, then each subfolder
            // by recursion, with device paths joined by "/". bSuccess is never changed, so this
            // returns true, also when PCDir is missing. The results of the per-file copies are not
            // checked.
            bool bSuccess = true;
            string destpath = string.Empty;

            if (!Directory.Exists(PCDir))
            {
                return bSuccess;
            }

            if (!DirectoryExists(SaveDir))
            {
                // SaveDir is created before any file is written into it. The recursive call
                // creates each subfolder the same way.
                CreateDirectory(SaveDir);
            }

            string[] Files = Directory.GetFiles(PCDir);
            foreach (string PCpath in Files)
            {
                FileInfo fito = new FileInfo(PCpath);
                destpath = SaveDir + "/" + fito.Name;
                ImportFileToDev(PCpath, destpath);
            }

            string[] DICT = Directory.GetDirectories(PCDir);
            foreach (string PCpath in DICT)
            {
                DirectoryInfo di = new DirectoryInfo(PCpath);
                destpath = SaveDir + "/" + di.Name;
                ImportDirToDev(PCpath, destpath);
            }


            return bSuccess;
        }

        /// <summary>
        /// Lists the whole PC tree first, then creates SaveDir, deletes each delpath device file,
        /// and creates every subfolder. After that each file is copied unless its device path is in
        /// Ignorepath. Progress starts from the value held on entry and is raised evenly per file
        /// up to nMaxProgress, capped at 98. Example: a start of 10, nMaxProgress 40 and 8 files
        /// give 5 per file, so 25 after three files. Skipped and failed files still advance
        /// progress. Only an exception gives false.
        /// </summary>
        public bool ImportDirToDev(string PCDir, string SaveDir, int nMaxProgress, ISEProgress progress, string[] delpath, string[] Ignorepath = null)
        {
            bool bSuccess = true;
            List<string> folderslist = new List<string>();
            List<string> fileslist = new List<string>();

            // Using a fixed starting value means each update is start plus work done, not added
            // onto values reported in between.
            int startpos = progress.ProgressPercentage;

            Loger.WriteLine("stratr ImportDirToDev ");
            try
            {
                Loger.WriteLine("Start GetPCAllFileAndFolder: " + PCDir);
                GetPCAllFileAndFolder(PCDir, folderslist, fileslist);
                Loger.WriteLine("End GetPCAllFileAndFolder: " + PCDir);
                this.CreateDirectory(SaveDir);

                if (delpath != null && delpath.Length > 0)
                {
                    foreach (string path in delpath)
                    {
                        DeleteFile(path, false);
                    }
                }

                // GetPCAllFileAndFolder lists every folder after its parent, so parents are always
                // created before their children.
                foreach (string foldstr in folderslist)
                {
                    // string.Replace swaps every case-sensitive occurrence of PCDir, and then
                    // backslashes become "/". Example: "C:\data\a\b.txt" with SaveDir "/Docs"
                    // becomes "/Docs\a\b.txt" and then "/Docs/a/b.txt".
                    string devpath = foldstr.Replace(PCDir, SaveDir).Replace(Path.DirectorySeparatorChar, '/');
                    CreateDirectory(devpath);
                }

                if (fileslist.Count > 0)
                {
                    double nPerprogress = nMaxProgress / (fileslist.Count * 1.0);
                    int havesize = 0;
                    Loger.WriteLine("stratr ImportFileToDev ");
                    foreach (string filestr in fileslist)
                    {
                        //替换文件分隔符，并戴上前缀
                        string savepath = filestr.Replace(PCDir, SaveDir).Replace(Path.DirectorySeparatorChar, '/');

                        // Ignorepath is compared with the mapped device path, not the PC path, and
                        // only whole paths ignoring case match.
                        if (!this.IsIgnoredPath(savepath, Ignorepath))
                        {
                            ImportFileToDev(filestr, savepath);
                        }

                        havesize++;
                        int nprogress = startpos + (int)(nPerprogress * havesize);
                        if (nprogress >= 99)
                        {
                            nprogress = 98;
                        }
                        progress.OnProgress(nprogress);
                    }
                }
                Loger.WriteLine("End ImportFileToDev ");
            }
            catch (Exception ex)
            {
                bSuccess = false;
                Loger.WriteLine("ImportDirToDev 3 failed: " + ex.Message);
            }

            Loger.WriteLine("End ImportDirToDev ");
            return bSuccess;
        }

        /// <summary>
        /// Splits nMaxProgress by integer division into one share per direct subfolder. Example: 30
        /// over 4 subfolders gives 7. After this folder's own files, progress rises by one share.
        /// Each subfolder is then copied by recursion with one share as its budget, and one more
        /// share is added on top of whatever that call reported. With no subfolders the share is 0,
        /// so this level reports nothing. No exception is caught here, and otherwise the method
        /// returns true.
        /// </summary>
        public bool ImportDirToDev(string PCDir, string SaveDir, int nMaxProgress, ISEProgress progress)
        {
            bool bSuccess = true;
            string path = string.Empty;
            string[] PCpath;
            string[] DICT;
            int nStep = 0;      //整个过程总共要执行的步骤

            int nPerStepProgress = 0;
            int nPertargetphoneProgress = 0;

            // A missing PC folder returns true without creating anything on the device.
            if (!Directory.Exists(PCDir))
            {
                return bSuccess;
            }

            DICT = Directory.GetDirectories(PCDir);
            if (DICT != null && DICT.Length > 0)
            {
                nPerStepProgress = nMaxProgress / DICT.Length;
            }

            PCpath = Directory.GetFiles(PCDir);
            if (nPerStepProgress > 0 && PCpath != null && PCpath.Length > 0)
            {
                nPertargetphoneProgress = PCpath.Length / nPerStepProgress + 1;
            }

            if (!DirectoryExists(SaveDir))
            {
                CreateDirectory(SaveDir);
            }

            int nstep = 0;

            foreach (string PCpathstr in PCpath)
            {
                string filenamebydest = Path.GetFileName(PCpathstr);
                path = SaveDir + "/" + filenamebydest;
                Loger.WriteLine("ImportFileToDev " + path);
                ImportFileToDev(PCpathstr, path);

                if (nstep >= nPertargetphoneProgress)
                {
                    if (nPerStepProgress > 1)
                    {
                        nStep = progress.ProgressPercentage + 1;

                        if (nStep >= 98)
                        {
                            nStep = progress.ProgressPercentage;
                        }
                    }

                    nstep = 0;
                }

                nstep++;
            }

            // If the raised value would reach 99, nStep falls back to the current value, the check
            // below fails, and nothing is reported.
            nStep = progress.ProgressPercentage + nPerStepProgress;
            if (nStep >= 99)
            {
                nStep = progress.ProgressPercentage;
            }
            if (progress.ProgressPercentage < nStep)
            {
                progress.OnProgress(nStep);
            }

            foreach (string DICTstr in DICT)
            {
                string dictpath = Path.GetFileName(DICTstr);
                path = SaveDir + "/" + dictpath;

                // The child receives the share as its own nMaxProgress and divides it further
                // among its own subfolders.
                ImportDirToDev(DICTstr, path, nPerStepProgress, progress);
                nStep = progress.ProgressPercentage + nPerStepProgress;
                if (nStep >= 99)
                {
                    nStep = progress.ProgressPercentage;
                }
                if (progress.ProgressPercentage < nStep)
                {
                    progress.OnProgress(nStep);
                }
            }
            return bSuccess;
        }
        #endregion import

        #region export

        /// <summary>
        /// Copies one device file to Savepath on the PC. It returns false at once if StopWrite is
        /// already raised, false if the device open fails, and false on any exception. A
        /// pre-existing PC file is deleted first, because FileMode.CreateNew throws when the file
        /// exists. If that delete fails, the failure is only logged and the CreateNew below ends in
        /// the catch. Stopping partway leaves a partial PC file and still returns true.
        /// </summary>
        public bool ExportFileToPC(string Devpath, string Savepath)
        {
            if (this.StopWrite)
            {
                return false;
            }

            bool bSuccess = true;
            try
            {
                long Handle = 0;
                int error;
                FileStream fileStream;
                // read_count is passed by ref and never reset. After the first read, each request
                // asks for as many bytes as the previous read returned.
                uint read_count = (uint)MaxWirte;
                byte[] Buf_Read;

                try
                {
                    if (System.IO.File.Exists(Savepath))
                    {
                        System.IO.File.Delete(Savepath);
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("ExportFileToPC Delete PC path failed: " + Savepath + ex.Message);
                }


                byte[] Dpath = System.Text.Encoding.UTF8.GetBytes(Devpath);
                error = AppleMobileDeviceAPI.AFCFileRefOpen(this.AfcHandle, Dpath, (int)EAfcOperationModes.eAFC_FOPEN_RDONLY, 0, out Handle);
                if (error != 0)
                {
                    Loger.WriteLine("AFCFileRefOpen failed: " + Devpath + ", error code is: " + error);
                    return false;
                }

                fileStream = new FileStream(Savepath, FileMode.CreateNew);

                Buf_Read = new byte[MaxWirte];
                do
                {
                    error = AppleMobileDeviceAPI.AFCFileRefRead(this.AfcHandle, Handle, Buf_Read, ref read_count);
                    // A read error or a zero-byte read ends the copy. Either way the handles are
                    // closed and true is returned.
                    if (error != 0 || read_count == 0)
                    {
                        break;
                    }

                    fileStream.Write(Buf_Read, 0, (int)read_count);
                    fileStream.Flush();
                    AppleMobileDeviceAPI.AFCFlushData(this.AfcHandle, Handle);

                } while (!StopWrite);

                error = AppleMobileDeviceAPI.AFCFileRefClose(this.AfcHandle, Handle);
                fileStream.Close();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ExportFileToPC failed: " + ex.Message);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// 导出指定文件夹到PC端
        /// </summary>
        /// <param name="DevDir"></param>
        /// <param name="PCDir"></param>
        /// <returns></returns>
        public bool ExportDevToPC(string DevDir, string PCDir, int nMaxProgress, ISEProgress progress)
        {
            // Lists the whole device tree, then rebuilds it under PCDir using each device path
            // with "/" turned into the PC separator and the leading separator trimmed. Example:
            // "/X/sub/a.txt" under "D:\out" becomes "D:\out\X\sub\a.txt". Progress is start plus
            // an even share per file, and values above 100 become 99. Only an exception outside
            // the per-item handlers gives false.
            bool ret = true;

            int startpos = progress.ProgressPercentage;

            try
            {
                List<string> lstFolders = new List<string>();
                List<string> lstFiles = new List<string>();

                Loger.WriteLine("strart GetDevAllFileAndFolder： " + DevDir);
                this.GetDevAllFileAndFolder(DevDir, lstFolders, lstFiles);
                Loger.WriteLine("End GetDevAllFileAndFolder：" + DevDir);
                if (!System.IO.Directory.Exists(PCDir))
                {
                    System.IO.Directory.CreateDirectory(PCDir);
                }

                foreach (string folderpath in lstFolders)
                {
                    string locafolder = folderpath.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                    string fullpath = Path.Combine(PCDir, locafolder);
                    try
                    {
                        // Any PC folder already at a mapped location is deleted recursively and
                        // then recreated empty, so its earlier contents are lost. Errors from the
                        // delete are ignored.
                        if (System.IO.Directory.Exists(fullpath))
                        {
                            System.IO.Directory.Delete(fullpath, true);
                        }
                    }
                    catch
                    {
                    }
                    if (!System.IO.Directory.Exists(fullpath))
                    {
                        System.IO.Directory.CreateDirectory(fullpath);
                    }


                }
                if (lstFiles.Count > 0)
                {
                    double nPerProgress = nMaxProgress / (lstFiles.Count * 1.0);
                    int nProcess = 0;
                    Loger.WriteLine("Start ExportDevToPC only files in Dir");
                    foreach (string filepath in lstFiles)
                    {
                        string locafilepath = filepath.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
                        string fullfilepath = Path.Combine(PCDir, locafilepath);
                        try
                        {
                            // ExportFileToPC catches its own exceptions and returns false. A
                            // failed file therefore still counts toward progress.
                            this.ExportFileToPC(filepath, fullfilepath);
                        }
                        catch
                        {

                            continue;
                        }

                        nProcess++;
                        int computeProcess = startpos + (int)(nPerProgress * nProcess);
                        if (computeProcess > 100)
                        {
                            computeProcess = 99;
                        }
                        progress.OnProgress(computeProcess);

                    }
                }

                Loger.WriteLine("End ExportDevToPC only files in Dir ");
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ExportDevToPC 3 failed: " + ex.Message);
                ret = false;
            }
            return ret;
        }

        public bool ExportDirToPC(string DevDir, string SaveDir, bool bNeedDir)
        {
            // Appends the device folder's own name to SaveDir, so DevDir is recreated as a folder
            // inside SaveDir. Its files are then exported into that folder. When bNeedDir is set,
            // each subfolder is handled the same way by recursion under the new SaveDir, which
            // nests the tree correctly. The return value reflects only the last GetFileInfo call
            // in this folder, or a stop. Results from the child calls are ignored.
            bool bSuccess = true;

            string destpath = string.Empty;
            DevFileInfo devinfo;

            // The result of GetFileInfo is not checked here, and devinfo.Name is used either way.
            GetFileInfo(out devinfo, DevDir);
            SaveDir = Path.Combine(SaveDir, devinfo.Name);

            if (!System.IO.Directory.Exists(SaveDir))
            {
                System.IO.Directory.CreateDirectory(SaveDir);
            }

            string[] files = GetFiles(DevDir);
            foreach (string Devpath in files)
            {
                if (this.StopWrite)
                {
                    bSuccess = false;
                    break;
                }

                // bSuccess is overwritten for each file, so one failed file is forgotten once a
                // later file succeeds.
                bSuccess = GetFileInfo(out devinfo, Devpath);
                if (bSuccess)
                {
                    destpath = Path.Combine(SaveDir, devinfo.Name);
                    ExportFileToPC(Devpath, destpath);
                }
            }

            if (bNeedDir)
            {
                string[] directs = GetDirectories(DevDir);
                foreach (string direct in directs)
                {
                    if (this.StopWrite)
                    {
                        bSuccess = false;
                        break;
                    }

                    ExportDirToPC(direct, SaveDir, bNeedDir);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Splits nprogress into equal shares: one for this folder's own files and one for each
        /// subfolder, with at least 1 per share. Example: 40 with 3 subfolders gives 10 each. After
        /// the files, progress rises by one share. Each subfolder then gets one share as its
        /// budget, and one more share is added after it. Nothing is reported once the sum would
        /// reach 99.
        /// </summary>
        public bool ExportDirToPC(string DevDir, string SaveDir, int nprogress, ISEProgress progress)
        {
            bool bSuccess = true;
            string destpath = string.Empty;
            DevFileInfo devinfo;
            int nStep = 0;
            GetFileInfo(out devinfo, DevDir);
            // As in the other overload, the device folder's name becomes a folder under SaveDir,
            // and the recursion passes that deeper path on.
            SaveDir = Path.Combine(SaveDir, devinfo.Name);

            if (!System.IO.Directory.Exists(SaveDir))
            {
                System.IO.Directory.CreateDirectory(SaveDir);
            }

            int nPerProgress = 0;
            string[] directs = GetDirectories(DevDir);
            if (directs != null && directs.Length > 0)
            {
                // The +1 reserves a share for the files directly in DevDir, so this is not divided
                // by zero even when there are no subfolders.
                nPerProgress = nprogress / (directs.Length + 1);
            }

            if (nPerProgress <= 0)
            {
                nPerProgress = 1;
            }

            string[] tmpFiles = GetFiles(DevDir);
            int filesstep = 0;

            if (nPerProgress > 0 && tmpFiles != null && tmpFiles.Length > 0)
            {
                filesstep = tmpFiles.Length / nPerProgress;
            }

            int havefiles = 0;
            foreach (string Devpath in tmpFiles)
            {
                if (this.StopWrite)
                {
                    bSuccess = false;
                    break;
                }

                bSuccess = GetFileInfo(out devinfo, Devpath);
                if (bSuccess)
                {
                    destpath = Path.Combine(SaveDir, devinfo.Name);
                    ExportFileToPC(Devpath, destpath);
                }

                if (havefiles >= filesstep)
                {
                    if (nPerProgress > 1)
                    {
                        nStep = progress.ProgressPercentage + 1;

                        if (nStep >= 98)
                        {
                            nStep = progress.ProgressPercentage;
                        }
                    }

                    havefiles = 0;
                }

                havefiles++;
            }

            nStep = progress.ProgressPercentage + nPerProgress;
            if (nStep >= 99)
            {
                nStep = progress.ProgressPercentage;
            }
            if (progress.ProgressPercentage < nStep)
            {
                progress.OnProgress(nStep);
            }

            foreach (string direct in directs)
            {
                // A stop sets false and skips the remaining subfolders. Progress already reported
                // stays in place.
                if (this.StopWrite)
                {
                    bSuccess = false;
                    break;
                }

                ExportDirToPC(direct, SaveDir, nPerProgress, progress);
                nStep = progress.ProgressPercentage + nPerProgress;
                if (nStep >= 99)
                {
                    nStep = progress.ProgressPercentage;
                }
                if (progress.ProgressPercentage < nStep)
                {
                    progress.OnProgress(nStep);
                }
            }

            return bSuccess;
        }

        #endregion export

        #region shared interface
        /// <summary>
        /// 得到dirpath目录下所有的文件文件夹信息,目录,并放到通用列表中
        /// </summary>
        /// <param name="dirpath"></param>
        /// <param name="folderslist"></param>
        /// <param name="filelist"></param>
        /// <returns></returns>
        private bool GetPCAllFileAndFolder(string dirpath, List<string> folderslist, List<string> filelist)
        {
            // Fills the caller's lists depth-first. At each level all direct subfolders are added
            // before the recursion, so every folder appears after its parent. A null list is
            // replaced by a local one, so the caller gets nothing back through that argument. A
            // missing or unreadable dirpath throws from Directory.GetDirectories.
            if (folderslist == null)
            {
                folderslist = new List<string>();
            }

            if (filelist == null)
            {
                filelist = new List<string>();
            }

            string[] folders = Directory.GetDirectories(dirpath);
            folderslist.AddRange(folders);

            string[] files = Directory.GetFiles(dirpath);
            filelist.AddRange(files);

            foreach (string folder in folders)
            {
                GetPCAllFileAndFolder(folder, folderslist, filelist);
            }

            return true;
        }

        /// <summary>
        /// 判断设备中的路径是否存在于忽略列表中
        /// </summary>
        /// <param name="devpath"></param>
        /// <param name="Igonrepath"></param>
        /// <returns></returns>
        private bool IsIgnoredPath(string devpath, string[] Igonrepath)
        {
            // Only whole-path equality ignoring case counts. A null or empty list ignores nothing.
            bool bNeedIgore = false;
            if (Igonrepath != null && Igonrepath.Length > 0)
            {
                foreach (string path in Igonrepath)
                {
                    if (path.ToLower() == devpath.ToLower())
                    {
                        bNeedIgore = true;
                        break;
                    }
                }
            }

            return bNeedIgore;
        }

        /// <summary>
        /// 得到dirpath目录下所有的文件文件夹信息,目录,并放到通用列表中
        /// </summary>
        /// <param name="dirpath"></param>
        /// <param name="folderslist"></param>
        /// <param name="fileslist"></param>
        /// <returns></returns>
        private bool GetDevAllFileAndFolder(string dirpath, List<string> folderslist, List<string> fileslist)
        {
            // Device-side version of GetPCAllFileAndFolder. It uses the inherited listings and
            // appends into the same pair of lists, with the same parent-before-child order and the
            // same handling of null lists.
            if (folderslist == null)
            {
                folderslist = new List<string>();
            }

            if (fileslist == null)
            {
                fileslist = new List<string>();
            }

            string[] folders = GetDirectories(dirpath);
            folderslist.AddRange(folders);

            string[] files = this.GetFiles(dirpath);
            fileslist.AddRange(files);

            foreach (string folder in folders)
            {
                GetDevAllFileAndFolder(folder, folderslist, fileslist);
            }

            return true;
        }

        #endregion shared interface

        /// <summary>
        /// Overwrites the device file at filepath with len bytes of fill data, chosen by datatype,
        /// in MaxWirte chunks, and raises progress as it goes. It returns -1 for a non-positive
        /// len, 0 when building fill data fails more than 20 times, and otherwise the last AFC
        /// error code: from the open, the last write, or the close.
        /// </summary>
        public int WriteFile(string filepath, FillDataType datatype, long len, ISEProgress progress, int Maxprogress, int nStep, int progressStep, int StepProgress)
        {
            int error = 0;
            int filelen = 0;
            long value = len;
            byte[] buffer = null;
            int nComputeProgress = 0;

            // Clears any earlier cancel, so only a Cancel issued while this call runs stops it.
            this.Init();

            if (datatype == FillDataType.File)
            {
                // Halving nStep for file-style fill changes both the header choice in
                // GetFillFileData and the nStep term of the progress formula. Example: 14 becomes
                // 7, which is under 10, so CreateSQLiteDB is used.
                nStep = nStep / 2;
            }

            Loger.WriteLine("Start wipedata :" + filepath);
            try
            {
                long m_handle = 0;

                if (len <= 0)
                {
                    return -1;
                }

                int nSetValue = 0;//设置值失败次数
                #region wipe a afcfileopen file

                //wipe
                byte[] bPath = System.Text.Encoding.UTF8.GetBytes(filepath);
                error = AppleMobileDeviceAPI.AFCFileRefOpen(this.AfcHandle, bPath, (int)EAfcOperationModes.eAFC_FOPEN_WRONLY, 0, out m_handle);
                // When the open fails, the error is logged and the loop is skipped, but the
                // Maxprogress == 1 update below still runs.
                if (error != 0)
                {
                    Loger.WriteLine("AFCFileRefOpen failed: " + error);
                }
                else
                {
                    buffer = new byte[MaxWirte];

                    while (value > 0)
                    {
                        // The chunk is MaxWirte bytes until less than that remains. value counts
                        // the bytes still to write.
                        if (value > MaxWirte)
                        {
                            filelen = MaxWirte;
                        }
                        else
                        {
                            filelen = (int)value;
                        }

                        try
                        {
                            switch (datatype)
                            {
                                case FillDataType.One:
                                    {
                                        for (int i = 0; i < filelen; i++)
                                        {
                                            // Fills only the first filelen bytes with a fixed
                                            // byte. The buffer is reused, so later chunks keep the
                                            // same contents.
                                            buffer[i] = (byte)0x31;
                                        }
                                        break;
                                    }
                                case FillDataType.File:
                                    {
                                        // Replaces the buffer with a new array of exactly filelen
                                        // bytes, generated again for every chunk.
                                        buffer = GetFillFileData(nStep, filelen);
                                        break;
                                    }
                                case FillDataType.Rand:
                                    {

                                        // Each chunk gets a new generator seeded from the clock,
                                        // and the whole MaxWirte buffer is filled even when only
                                        // filelen bytes are sent.
                                        Random random = new Random((int)DateTime.Now.Ticks);
                                        random.NextBytes(buffer);
                                        break;
                                    }
                                case FillDataType.Zero:
                                    {
                                        // The buffer is left as allocated, which is all zeros,
                                        // because datatype stays the same for the whole call.
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }
                        catch
                        {
                            // A failure while building data retries the same chunk, since value is
                            // unchanged. After 21 failures the method gives up with 0.
                            nSetValue++;

                            Loger.WriteLine("Wipe Data Set write byte failed, and set again, continue");
                            if (nSetValue > 20)
                            {
                                return 0;
                            }
                            continue;
                        }

                        //the last one, may be, will not be an integral number of 1024 bytes
                        error = AppleMobileDeviceAPI.AFCFileRefWrite(this.AfcHandle, m_handle, buffer, filelen);                      
                        if (error != 0)
                        {
                            break;
                        }

                        // A cancel is checked only after the current chunk has been written, so at
                        // least one chunk goes out.
                        if (filelen == 0 || this.bCancel)
                        {
                            break;
                        }

                        value = value - filelen;
                        AppleMobileDeviceAPI.AFCFlushData(this.AfcHandle, m_handle);

                        #region update progress
                        //计算进度条
                        try
                        {
                            if (Maxprogress > 1)
                            {
                                // persize scales the 0–100 value from CaclProgress into this
                                // call's Maxprogress range. The total adds the completed steps and
                                // the earlier files. Example: Maxprogress 10 with a ratio of 50
                                // gives 5. With progressStep 2, StepProgress 20 and nStep 3 the
                                // total is 5 + 40 + 30 = 75. Progress only moves forward.
                                double persize = (Maxprogress * 1.0) / 100;
                                nComputeProgress = (int)(CaclProgress(len, value) * persize);
                                if (nComputeProgress <= Maxprogress)
                                {
                                    int totalProgress = nComputeProgress + (progressStep * StepProgress) + (nStep * Maxprogress);
                                    if (progress.ProgressPercentage < totalProgress)
                                    {
                                        progress.OnProgress(totalProgress);
                                    }
                                }
                            }
                        }
                        catch { }
                        #endregion

                        System.Threading.Thread.Sleep(1);
                    }

                    error = AppleMobileDeviceAPI.AFCFileRefClose(this.AfcHandle, m_handle);
                }

                // With Maxprogress of 1 the loop never reports, because it needs a value above 1.
                // So one update is sent here with nComputeProgress still 0: progressStep *
                // StepProgress + nStep.
                if (Maxprogress == 1)
                {
                    int totalProgress = nComputeProgress + (progressStep * StepProgress) + (nStep * Maxprogress);
                    if (progress.ProgressPercentage < totalProgress)
                    {
                        progress.OnProgress(totalProgress);
                    }

                    Loger.WriteLine("Current Progress: " + progress.ProgressPercentage + ", the step progress is: " + totalProgress);
                }

                #endregion
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SmartFileSystem WriteFile failed :" + ex.Message + ", filelen :" + filelen);
            }

            Loger.WriteLine("End wipedata: " + filepath);
            return error;
        }

        private byte[] CreateJPG(long len)
        {
            // Returns a buffer of len bytes: the fixed 16-byte table in front, followed by random
            // bytes. When len is under 16, tmplen is negative and the allocation throws. That is
            // logged, and the all-zero buffer of len bytes is returned.
            byte[] imgbuff = new byte[len];
            try
            {
                byte[] img = new byte[] 
                {255,216,255,225,47,254,69,120,105,102,0,0,77,77,0,42};//JPEGHEADER
                long tmplen = len - img.Length;
                byte[] buff = new byte[tmplen];
                Random random = new Random((int)DateTime.Now.Ticks);
                random.NextBytes(buff);
                Array.Copy(img, 0, imgbuff, 0, img.Length);
                Array.Copy(buff, 0, imgbuff, img.Length, tmplen);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateJPG failed: " + ex);
            }

            return imgbuff;
        }

        private byte[] CreateSQLiteDB(long len)
        {
            // Same as CreateJPG, but with a fixed 32-byte table in front. When len is under 32,
            // the all-zero buffer of len bytes is returned after logging.
            byte[] dbfile = new byte[len];
            try
            {
                byte[] SQLITEHEADER = new byte[] 
                {0x53,0x51,0x4C,0x69,0x74,0x65,0x20,0x66,0x6F,0x72,0x6D,0x61,0x74,0x20,0x33,0x00,
                0x10,0x00,0x02,0x02,0x00,0x40,0x20,0x20,0x00,0x00,0x00,0x03,0x00,0x00,0x00,0x02};
                long tmplen = len - SQLITEHEADER.Length;
                byte[] data = new byte[tmplen];
                Random random = new Random((int)DateTime.Now.Ticks);
                random.NextBytes(data);
                //添加SQLite的数据头.
                Array.Copy(SQLITEHEADER, 0, dbfile, 0, SQLITEHEADER.Length);
                Array.Copy(data, 0, dbfile, SQLITEHEADER.Length, tmplen);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateSQLiteDB failed: " + ex);
            }

            return dbfile;
        }

        private byte[] GetFillFileData(int nStep, long len)
        {
            // The first allocation is always replaced. Steps below 10 get the CreateSQLiteDB
            // layout, and all later steps get the CreateJPG layout.
            byte[] data = new byte[len];
            if (nStep < 10)
            {
                data = this.CreateSQLiteDB(len);
            }
            else
            {
                data = this.CreateJPG(len);
            }

            return data;
        }

        //进度条计算
        private int CaclProgress(long totallen, long lastlen)
        {
            // Turns bytes written into a progress value from totallen and the bytes left. Below 1
            // GiB written, it counts whole 200 MiB blocks, which gives 0 to 5. From 1 GiB on, it
            // gives the percent written. Example: 500 MiB written gives 2. For a 4 GiB total with
            // 2 GiB written it gives 50. A non-positive total or a negative remainder gives 0.
            int nret = 0;

            if (totallen <= 0 || lastlen < 0)
            {
                return 0;
            }

            long have = (totallen - lastlen);
            if (1024 * 1024 * 1024 > have)
            {
                nret = (int)((have) / (200 * 1024 * 1024));
            }
            else
            {
                nret = (int)((have * 1.0 / totallen) * 100);
            }

            return nret;

        }
    }
}
