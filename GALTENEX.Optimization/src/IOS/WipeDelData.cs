/*
 * Processes database files in a device's local backup for one data type. StartEraserDelData gets
 * the file names for that type from GetBackupSqlitedbname and looks for each under the backup
 * folder for the device's UDID. It passes every file it finds, with a temporary work directory, to
 * EraserHelper.EraserDelData. For notes it can first clean the device's notes database directly,
 * and for photos it copies each processed file over the local library's Photos.sqlite. The
 * constructor builds its paths from the device's BackupDir and UDID, so both must be set before it
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;


using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization.IOS.COM;

namespace GALTENEX.Optimization.IOS
{
    using System.Collections.Generic;

    public class WipeDelData
    {
        string SaveDir;
        string BackupDir;
        SmartDevice iPhonedev;

        public WipeDelData(SmartDevice dev)
        {
            this.iPhonedev = dev;
            // SaveDir is the empty string when the temporary directory could not be created; it is
            // still passed to EraserHelper.
            this.SaveDir = this.CreateTempDir();
            this.BackupDir = System.IO.Path.Combine(dev.BackupDir,dev.UDID);
        }

        /// <summary>
        /// Does nothing and always returns true.
        /// </summary>
        public bool CancelEraser()
        {
            return true;
        }

        /// <summary>
        /// Returns false only when EraserDelData fails or an exception is thrown; a type with no
        /// names, or with no files found, succeeds. Progress reports 10 and 90 for each file found,
        /// then 100. ErrorText is always set, to the exception message or to an empty string.
        /// </summary>
        public bool StartEraserDelData(RecoverDataType dataType, ISEProgress progress, bool bDel = false,byte[] DBSrcHash = null)
        {
            bool ret = true;
            string srcdb = string.Empty;
            string backdir =string.Empty;
            string errinfo = string.Empty;

            Loger.WriteLine("StartEraserDelData,  wipe DataType is: " + dataType.ToString(), LogerLevel.Error);  
            try
            {
                backdir = BackupDir;
                List<string> srcdblist = WipeDelData.GetBackupSqlitedbname(dataType, iPhonedev.OSVersion.Major);
                if (dataType == RecoverDataType.SE_Notes && bDel == false)
                {
                    Loger.WriteLine("Start DeleteSqliteDelData RecoverDataType.SE_Notes", LogerLevel.Error);
                    NoteDB noteDB = new NoteDB(iPhonedev);
                    // DeleteNoteSqliteDelSignData and EndWrite(true) run only when BeginWrite
                    // succeeds.
                    if (noteDB.BeginWrite())
                    {
                        noteDB.DeleteNoteSqliteDelSignData();
                        noteDB.EndWrite(true);
                    }
                }

                List<string> srcdbs = new List<string>();
                foreach (string db in srcdblist)
                {
                    srcdb = Path.Combine(backdir, db);

                    // 检查一下文件是否存在
                    if (!File.Exists(srcdb))
                    {
                        // From major version 10, a missing file is looked for in a subfolder named
                        // by the first two characters of its name; a name starting with ab is
                        // looked for under backdir/ab. Files not found are skipped.
                        if (iPhonedev.OSVersion.Major >= 10)
                        {
                            string hashheader = db.Substring(0, 2);
                            srcdb = Path.Combine(Path.Combine(backdir, hashheader), db);
                        }
                        if (!File.Exists(srcdb))
                        {
                            continue;
                        }
                    }

                    progress.OnProgress(10);

                    srcdbs.Add(srcdb);
                    progress.OnProgress(90);

                }
                if (srcdbs.Count > 0)
                {
                    ret = EraserHelper.EraserDelData(srcdbs.ToArray(), SaveDir, iPhonedev.OSVersion.Major);
                    if (!ret)
                    {
                        Loger.WriteLine("EraserDelData failed: ", LogerLevel.Error);
                    }
                }
                // 拷贝upload回照片库
                foreach (string db in srcdbs)
                {
                    // For major version 6 or later and SE_Photos, each processed file overwrites
                    // PhotoData/Photos.sqlite under the photo library path, so the last file found
                    // is the one left. Copy errors are ignored.
                    if (iPhonedev.OSVersion.Major >= 6 && dataType == RecoverDataType.SE_Photos)
                    {
                        try
                        {
                            string libraryPhotosDb = Path.Combine(iPhonedev.PhotoLibraryPath, "PhotoData/Photos.sqlite");
                            System.IO.File.Copy(db, libraryPhotosDb, true);
                        }
                        catch { }
                    }
                }

                progress.OnProgress(100);
            }
            catch (Exception ex)
            {
                errinfo = "StartEraserDelData failed: " + ex.Message;
                Loger.WriteLine(errinfo, LogerLevel.Error);
                ret = false;
            }
            if (ret)
            {               
                Loger.WriteLine("StartEraserDelData success", LogerLevel.Error);
            }
            else
            {
                Loger.WriteLine("StartEraserDelData failed! ", LogerLevel.Error);
            }
            progress.ErrorText = errinfo;
            return ret;
        }
   

        /// <summary>
        /// Uses ws_se_tmp under the device's BackupDir and creates it if it is missing. On an
        /// exception it logs and returns the empty string.
        /// </summary>
        private string CreateTempDir()
        {
            string tempdir = string.Empty ;
            try
            {
                tempdir = Path.Combine(this.iPhonedev.BackupDir, "ws_se_tmp");
                if (!String.IsNullOrEmpty(tempdir) && !Directory.Exists(tempdir))
                {
                    Directory.CreateDirectory(tempdir);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(String.Format("{0} CreateTempDir failed: {1}", tempdir, ex.ToString()), LogerLevel.Error);
                tempdir = String.Empty;
            }
            return tempdir;
        }

        /// <summary>
        /// Maps a data type and major OS version to the file names searched for in the backup. Call
        /// history adds a second name above version 7 and notes above version 8. Safari history has
        /// a name only from version 8, and the three photo types share the same two names. Types
        /// not listed return an empty list.
        /// </summary>
        static public List<string> GetBackupSqlitedbname(RecoverDataType dataType, int niOS, bool bDelPhoto = false)
        {
            List<string> destdb = new List<string>();
            destdb.Clear();
            string destdbname = string.Empty;   // imkeys数据库的通用名
            switch (dataType)
            {
                case RecoverDataType.SE_Contact:
                    destdb.Add("31bb7ba8914766d4ba40d6dfb6113c8b614be442");
                    break;
                case RecoverDataType.SE_Message:
                    destdb.Add("3d0d7e5fb2ce288813306e4d4636395e047a3d28");
                    break;
                case RecoverDataType.SE_CalendarReminder:
                    destdb.Add("2041457d5fe04d39d0ab481178355df6781e6858");
                    break;
                case RecoverDataType.SE_CallHistory:
                    destdb.Add("2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca");
                    if (niOS > 7)       // ios8之后两个数据库
                    {
                        destdb.Add("5a4935c78a5255723f707230a451d79c540d2741");
                    }
                    break;
                case RecoverDataType.SE_Notes:
                    destdb.Add("ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                    if (niOS > 8)
                    {
                        destdb.Add("4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                    }
                    break;
                case RecoverDataType.SE_SafariBookmark:
                    destdb.Add("d1f062e2da26192a6625d968274bfda8d07821e4");
                    break;
                case RecoverDataType.SE_SafariHistory:
                    if (niOS >= 8)
                    {
                        destdb.Add("e74113c185fd8297e140cfcf9c99436c5cc06b57");
                    }
                    break;
                case RecoverDataType.SE_VoiceMemo:
                    destdb.Add("303e04f2a5b473c5ca2127d65365db4c3e055c05");
                    break;
                case RecoverDataType.SE_VoiceEmail:
                    destdb.Add("992df473bbb9e132f4b3b6e4d33f72171e97bc7a");
                    break;
                case RecoverDataType.SE_Music:
                    destdb.Add("MediaLibrary.sqlitedb");
                    break;
                case RecoverDataType.SE_PhotoStream:
                case RecoverDataType.SE_CameraRoll:
                case RecoverDataType.SE_Photos:
                    destdbname = "12b144c0bd44f2b3dffd9186d3f9c05b917cee25";
                    destdb.Add(destdbname);
                    destdb.Add("Photos.sqlite");
                    break;
                default:
                    destdbname = string.Empty;
                    break;
            }
            return destdb;
        }
    }
}
