/*
 * Overwrites a device's free space with fill files and then removes them. StartWipeData picks one
 * or more fill patterns from the wipe level and sizes the fill from the device's available disk.
 * For each pattern it creates /ws_wipedata, writes numbered files into it through FillData and
 * WriteFiles, and deletes the directory. The FileSystemManger is shared by every step and is
 * rebuilt from the device when a create, delete or write reports failure. SetStopWipeData sets the
 * StopWipe flag that the pattern and file loops poll, stops file writing and deletes the fill
 * directory on a new thread. Progress and a final Success, Failed or Cancelled result go to the
 * caller's ISEProgress.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization.IOS.COM;

namespace GALTENEX.Optimization.IOS
{
    using GALTENEX.Optimization.Tasks;
    // 擦除设备数据
    public class WipeData
    {
        private FileSystemManger filesystem;        // 需传参
        private SmartDevice iPhoneDev;
        private List<FillDataType> datetypelist;
        /// <summary>
        /// Polled before each pattern pass, after each pass and before each file. SetStopWipeData
        /// sets it, and StartWipeData resets it on entry, so a stop requested before a run begins
        /// does not carry over.
        /// </summary>
        private bool StopWipe;
        private const string wipefileDir = "/ws_wipedata";
        /// <summary>
        /// Number of bytes to fill in the current run: the available disk, minus a 100 MB reserve
        /// when there is more than that. Set at the start of StartWipeData.
        /// </summary>
        private Int64 BeforeWipeTotalDisk;
        public WipeData(SmartDevice dev)
        {
            this.iPhoneDev = dev;
            this.filesystem = this.iPhoneDev.FileSystem;
            this.filesystem.Init();
            datetypelist = new List<FillDataType>();
        }

        /// <summary>
        /// Disposes whichever FileSystemManger is current when the object is finalized, which may
        /// be a replacement built after a failure.
        /// </summary>
        ~WipeData()
        {
            this.filesystem.Dispose();
        }

        public void DeleteFillData()
        {
            if (this.filesystem != null)
            {
                this.filesystem.DeleteDirectory(wipefileDir, false);
            }
        }

        /// <summary>
        /// StopWipe is set before anything that can throw, so even if the cancel or the thread
        /// start fails, a running StartWipeData still ends as Cancelled. Exceptions are only
        /// logged.
        /// </summary>
        public void SetStopWipeData()
        {
            try
            {
                this.StopWipe = true;
                // 取消时杀进度,先杀进度,不然导致File system调用，进度无法取消
                filesystem.Cancel();
                // 删除文件
                System.Threading.Thread deleteThread = new Thread(new ThreadStart(DeleteFillData));
                deleteThread.Start();               
            }
            catch (System.Exception err)
            {
                Loger.WriteLine("SetStopWipeData failed " + err.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// ret becomes false when the fill directory cannot be created, when an exception is
        /// thrown, or when the stop flag is seen after a pass; the value returned by FillData is
        /// not used. An empty pattern list returns false early and leaves SyncResult unset.
        /// </summary>
        public bool StartWipeData(WipeLevel lev, ISEProgress progress, WipeType type = WipeType.WipeAll)
        {
            Loger.WriteLine("<SE_TIME> Fill Data start Time: " + DateTime.Now.ToString(), LogerLevel.Error);
            this.StopWipe = false;
            bool ret = true;
            // A leftover fill directory is removed and recreated. If creation fails, the
            // FileSystemManger is replaced once before Init.
            if (this.filesystem.DirectoryExists(wipefileDir))
            {
                this.filesystem.DeleteDirectory(wipefileDir, false);
            }
            if (!this.filesystem.CreateDirectory(wipefileDir))
            {
                Loger.WriteLine("Fill Data Reset File System!", LogerLevel.All);
                this.filesystem = new FileSystemManger(iPhoneDev);
            }
            filesystem.Init();
            this.SetWipeLevel(lev);
            try
            {
                progress.OnProgress(1);
                if (this.datetypelist.Count <= 0)
                {
                    Loger.WriteLine("datetypelist count is 0", LogerLevel.Error);
                    Loger.WriteLine("<SE_TIME> Fill Data End Time: " + DateTime.Now.ToString(), LogerLevel.Error);
                    return false;
                }
                // When available disk is 100 MB or less, nothing is subtracted and the whole
                // amount is filled.
                Int64 reserveDisk = 100 * 1024 * 1024; // 100M 空间留着生成文件         
                this.BeforeWipeTotalDisk = this.iPhoneDev.AvailableDisk;
                if (this.BeforeWipeTotalDisk > reserveDisk)
                {
                    this.BeforeWipeTotalDisk -= reserveDisk;
                }

                Loger.WriteLine("Wipe Data Size is: " + this.BeforeWipeTotalDisk.ToString(), LogerLevel.Error);
                // Files are capped at 11 GiB each, and the +1 guarantees at least one file.
                // Example: 30 GiB to fill gives fillnums = 30/11 + 1 = 3 and write_pernum_len = 10
                // GiB + 1 byte.
                Int64 MaxWipelen = 11L * 1024L * 1024L * 1024L; // 写入N的数据块的最大尺寸
                int fillnums = (int)(this.BeforeWipeTotalDisk / MaxWipelen) + 1;    // 每次填充文件的个数                
                Int64 write_pernum_len = this.BeforeWipeTotalDisk / fillnums + 1;     // 每次填充文件的长度

                // With the three High patterns PerstepProgress is 33, and with three files
                // StepProgress = 33 / 3 = 11. With more files than PerstepProgress, integer
                // division makes StepProgress 0. An empty list cannot divide by zero here because
                // the count check already returned.
                int stepkinds = this.datetypelist.Count;     //   总的填充次数
                int PerstepProgress = 100 / stepkinds;          // 每一次填充类型的进度

                int curstep = 0;
                int StepProgress = PerstepProgress / fillnums;       // 每一阶段的 进度

                Loger.WriteLine("StartWipeData strart DeleteDirectory wipefileDir", LogerLevel.Error);               
                // （一）删文件              
                filesystem.DeleteDirectory(wipefileDir, false);
                // Each pass creates the directory, fills it, deletes it, waits a second and
                // reports PerstepProgress times the completed passes. A failed create or delete
                // gets one retry on a fresh FileSystemManger after a one-second pause; if the
                // retry also fails, the loop is abandoned.
                foreach (FillDataType StepKind in this.datetypelist) // 每一次的填充
                {
                    if (this.StopWipe)
                    {
                        this.filesystem.SetStopWriteFile(true);
                        Loger.WriteLine("StartWipeData set Cancel", LogerLevel.Error);
                        break;
                    }
                    // （二）填充数据
                    ret = this.filesystem.CreateDirectory(wipefileDir);
                    if (!ret)
                    {
                        this.filesystem.Dispose();
                        Thread.Sleep(1000);
                        this.filesystem = new FileSystemManger(this.iPhoneDev);
                        this.filesystem.Init();
                        ret = this.filesystem.CreateDirectory(wipefileDir);
                        if (!ret)
                        {
                            Loger.WriteLine("StartWipeData  CreateDirectory  failed: " + wipefileDir, LogerLevel.Error);
                            break;
                        }
                    }

                    // The File pattern always writes 200 files, each BeforeWipeTotalDisk / 200 + 1
                    // bytes. For Medium, PerstepProgress is 100, so StepProgress becomes 100 / 200
                    // = 0.
                    if (StepKind == FillDataType.File)
                    {
                        fillnums = 200;   // 带文件添加一共i个文件
                        write_pernum_len = this.BeforeWipeTotalDisk / fillnums + 1;     // 每次填充文件的长度
                        StepProgress = PerstepProgress / fillnums;       // 每一阶段的 进度
                    }
                    Loger.WriteLine("Wipe every file Size is: " + write_pernum_len.ToString(), LogerLevel.Error);
                    // StepProgress arrives in FillData as stepMaxprogress and PerstepProgress as
                    // stepprogress.
                    this.FillData(StepKind, write_pernum_len, fillnums, progress, StepProgress, curstep, PerstepProgress);
                    // （三）删文件
                    Loger.WriteLine("Start Delete wipe file", LogerLevel.Error);
                    if (!this.filesystem.DeleteDirectory(wipefileDir, false))
                    {
                        this.filesystem.Dispose();
                        Thread.Sleep(1000);
                        this.filesystem = new FileSystemManger(this.iPhoneDev);
                        this.filesystem.Init();
                        if (!this.filesystem.DeleteDirectory(wipefileDir, false))
                        {
                            Loger.WriteLine("Delete dir " + wipefileDir + " failed!", LogerLevel.Error);
                            break;
                        }                      
                    }
                    Loger.WriteLine("Delete wipe file dir", LogerLevel.Error);
                    curstep++;
                    
                    Thread.Sleep(1000);
                    progress.OnProgress(PerstepProgress * curstep); // 修改进度：进度条显示为百分比控件
                    
                    Loger.WriteLine("Wipedata lev is " + StepKind.ToString() + ", Complete " + curstep.ToString() +
                        " step wipedata", LogerLevel.Error);
                    // Last check
                    if (this.StopWipe)
                    {
                        ret = false;
                        Loger.WriteLine("StartWipeData set Cancel", LogerLevel.Error);
                        break;
                    }
                }
            }
            catch (System.Exception err)
            {

                Loger.WriteLine("StartWipeData Exception failed :" + err.Message, LogerLevel.Error);
                ret = false;
            }
            // However the loop ended (finished, broke or threw), progress goes to 90, the fill
            // directory is deleted once more with one retry, and progress is set to 100 before the
            // result is chosen.
            progress.OnProgress(90);
            // （三）删文件
            Loger.WriteLine("start Last Delete wipe file dir", LogerLevel.Error);
            if (!this.filesystem.DeleteDirectory(wipefileDir, false))
            {
                this.filesystem.Dispose();
                Thread.Sleep(1000);
                this.filesystem = new FileSystemManger(this.iPhoneDev);
                this.filesystem.Init();
                if (!this.filesystem.DeleteDirectory(wipefileDir, false))
                {
                    Loger.WriteLine("Delete dir " + wipefileDir + " failed!", LogerLevel.Error);
                }
            }
            Loger.WriteLine("End Last Delete wipe file dir", LogerLevel.Error);

            progress.OnProgress(100);
            // A set StopWipe flag takes precedence over ret, so a stopped run reports Cancelled
            // even when ret is still true.
            if (!this.StopWipe) // 操作成功
            {
                if (ret)
                {
                    progress.SyncResult = SESyncResult.Success;
                    Loger.WriteLine("<SE_TIME> Fill Data success ", LogerLevel.Error);
                }
                else
                {
                    Loger.WriteLine("<SE_TIME> Fill Data failed ", LogerLevel.Error);
                    progress.SyncResult = SESyncResult.Failed;
                }
            }
            else
            {
                progress.SyncResult = SESyncResult.Cancelled;
                Loger.WriteLine("<SE_TIME> Fill Data Cancelled", LogerLevel.Error);
            }
            Loger.WriteLine("<SE_TIME> Fill Data End Time: " + DateTime.Now.ToString(), LogerLevel.Error);
            return ret;
        }

        /// <summary>
        /// Rebuilds the pattern list. Lower writes zeros once and Medium writes the File type once.
        /// High makes three passes with zeros, ones and random data. Any other level falls back to
        /// zeros.
        /// </summary>
        private void SetWipeLevel(WipeLevel lev)
        {
            this.datetypelist.Clear();
            switch (lev)
            {
                case WipeLevel.Lower:
                    this.datetypelist.Add(FillDataType.Zero);
                    break;
                case WipeLevel.Medium:
                    datetypelist.Add(FillDataType.File);
                    break;
                case WipeLevel.High:
                    datetypelist.Add(FillDataType.Zero);
                    datetypelist.Add(FillDataType.One);
                    datetypelist.Add(FillDataType.Rand);
                    break;
                default:
                    this.datetypelist.Add(FillDataType.Zero);
                    break;
            }
        }

        // 生成要填充文件，防止和其他内容的文件重复
        private string GetFillFilePath(FillDataType dtype, int filenum)
        {
            string wipefile = string.Empty;
            // For the File pattern, indexes 0 to 9 get fixed database-style names and higher
            // indexes get IMG_<n>.JPG; for example, index 57 becomes /ws_wipedata/IMG_57.JPG. All
            // other patterns use safeEraser_<n>.
            if (dtype == FillDataType.File)
            {
                if (filenum < 10)       // table文件
                {
                    string filename = string.Empty;
                    switch (filenum)
                    {
                        case 0:
                            filename = "MediaLibrary.sqlitedb";
                            break;
                        case 1:
                            filename = "Photos.sqlite";
                            break;
                        case 2:
                            filename = "Recordings.db";
                            break;
                        case 3:
                            filename = "downloads.28.sqlitedb";
                            break;
                        case 4:
                            filename = "sms.db";
                            break;
                        case 5:
                            filename = "AddressBook.sqlitedb";
                            break;
                        case 6:
                            filename = "call_history.db";
                            break;
                        case 7:
                            filename = "Bookmarks.db";
                            break;
                        case 8:
                            filename = "Calendar.sqlitedb";
                            break;
                        case 9:
                            filename = "Extras.db";
                            break;
                        default:
                            filename = "notes.sqlite";
                            break;
                    }
                    wipefile = wipefileDir + "/" + filename;
                }
                else
                {
                    wipefile = wipefileDir + "/IMG_" + filenum.ToString() + ".JPG";
                }

            }
            else
            {
                wipefile = wipefileDir + "/safeEraser_" + filenum.ToString();
            }
            return wipefile;
        }
        /// <summary>
        /// Writes Fillnums files of MaxWipelen bytes each for one pattern and checks the stop flag
        /// before every file. For the File pattern, stepMaxprogress is replaced by 1 for odd
        /// indexes and 0 for even ones. A write result of 12 is logged as a full device and ends
        /// the loop. Any other non-zero result, including -1 from an exception, replaces the
        /// FileSystemManger and the loop continues. Returns the last write result.
        /// </summary>
        private int FillData(FillDataType dtype, Int64 MaxWipelen, int Fillnums, ISEProgress progress,
            int stepMaxprogress, int curstep, int stepprogress)
        {
            int nWriteState = 0;
            String wipeFilePath = string.Empty;
            for (int i = 0; i < Fillnums; i++)    // 文件块循环
            {
                if (this.StopWipe)
                {
                    this.filesystem.SetStopWriteFile(true);
                    break;
                }

                if (dtype == FillDataType.File)
                {
                    stepMaxprogress = 0;
                    if (i % 2 != 0)
                    {
                        stepMaxprogress = 1;
                    }
                    else
                    {
                        stepMaxprogress = 0;
                    }
                }
                wipeFilePath = this.GetFillFilePath(dtype, i);

                nWriteState = this.WriteFiles(wipeFilePath, dtype, MaxWipelen, progress, stepMaxprogress, i, curstep, stepprogress);
                if (nWriteState == 12)
                {
                    // 文件系统满了。
                    Loger.WriteLine("The iPhone is full", LogerLevel.Error);
                    break;
                }

                if (nWriteState != 0)
                {
                    this.filesystem.Dispose();
                    this.filesystem = new FileSystemManger(iPhoneDev);
                    this.filesystem.Init();
                }
            } // 文件块循环

            return nWriteState;
        }

        // 说明：请先导入文件目录，再导入sqlite
        private bool ImportPhotoLibrary(String fromPath)
        {
            bool ret = true;
            try
            {
                // PhotoData is copied from fromPath only when the device's major OS version is
                // above 5. DelDir then runs on the device's BackupDir unless the import threw.
                if (this.iPhoneDev.OSVersion.Major > 5)  // 6.0 及以上系统
                {
                    string srcdir = Path.Combine(fromPath, "PhotoData");
                    ret = this.iPhoneDev.FileSystem.ImportDirToDev(srcdir, "/PhotoData");
                }
                IOSUtils.DelDir(this.iPhoneDev.BackupDir, false);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ImportPhotoLibrary  failed: " + ex.Message, LogerLevel.Error);
                ret = false;
            }
            return ret;
        }



        /// <summary>
        /// Passes every argument through to FileSystemManger.WriteFile unchanged. Any exception
        /// becomes the result -1, after the path and length are logged.
        /// </summary>
        private int WriteFiles(String wipefile,FillDataType dtype, Int64 PerWipelen, ISEProgress progress,
            int Maxprogress, int nStep, int progressStep, int StepProgress)
        {
            int nWriteState = 0;
            try
            {
                nWriteState = this.filesystem.WriteFile(wipefile, dtype, PerWipelen, progress, Maxprogress,
                    nStep, progressStep, StepProgress);
            }
            catch (System.Exception e)
            {
                Loger.WriteLine("WriteFiles " + wipefile + " failed: " +
                    e.Message + ", file len is :" + PerWipelen.ToString(), LogerLevel.Error);
                nWriteState = -1;
            }
            return nWriteState;
        }
    }
}
