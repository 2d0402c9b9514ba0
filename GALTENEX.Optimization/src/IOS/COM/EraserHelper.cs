/*
 * Wipes records from SQLite databases inside a device backup by running native code on copies of
 * them. The native code writes a cleaned copy next to each one, and that copy replaces the
 * original. The backup's manifest is then updated for the changed file. CreateResetRes asks the
 * same native object to write reset resources into a folder. ParseEraseriMobile supplies the
 * IEraserSqlitedb wrapper for both paths, and every outcome is reduced to a bool, with exceptions
 * logged through Loger.
 */
using System;
using System.Linq;
using System.IO;

namespace GALTENEX.Optimization.IOS.COM
{
    internal class EraserHelper
    {
        /// <summary>
        /// Gets a native eraser object, then asks it to write reset resources for the given OS
        /// major version into SaveDir, with the jailbreak flag fixed to false. Returns true only
        /// when the native call returns 0. Any exception, such as a failure to load or bind the
        /// native library, is logged and turns into false.
        /// </summary>
        public static bool CreateResetRes(string SaveDir, int verMajor)
        {
            IEraserSqlitedb Eraserptr = null;
            bool bRet = true;
            try
            {
                if (Eraserptr == null)
                {
                    bRet = EraserHelper.ParseEraseriMobile(out Eraserptr);
                    if (bRet == false)
                    {
                        return false;
                    }
                }
                // The native return code is treated as success only when it is 0; every other
                // value maps to false.
                if (Eraserptr.ReleaseResetResource(false, verMajor, SaveDir) == 0)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            catch (Exception e)
            {
                bRet = false;
                Loger.WriteLine("CreateResetRes failed: " + e.Message, LogerLevel.Error);
            }

            return bRet;
        }
        /// <summary>
        /// Processes each path in dbs independently and returns true only if every existing
        /// database was cleaned and, where required, its manifest entry was updated. An empty array
        /// returns true.
        /// </summary>
        public static bool EraserDelData(string[] dbs, string saveDir, int verMajor)
        {
            bool bRet = true;
            string curDeviceUUID = string.Empty;
            IEraserSqlitedb Eraserptr = null;
            if (Eraserptr == null)
            {
                bRet = EraserHelper.ParseEraseriMobile(out Eraserptr);
                if (bRet == false)
                {
                    return false;
                }
            }
            // This runs outside the per-file try block, so an exception while creating the folder
            // goes straight to the caller.
            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
            }
            bool bResult = true;
            foreach (string dbpath in dbs)
            {
                try
                {
                    // A missing source path is skipped through continue, which also skips the
                    // bResult update below, so a missing file never counts as a failure.
                    if (!File.Exists(dbpath))
                    {
                        continue;
                    }
                    // The hash is read here, before the original file is overwritten, and later
                    // passed to ModifyBackupControlManifest together with the new contents.
                    byte[] hash = BackupFilesManger.GetBackupFileHash(dbpath);
                    // saveDir is deleted at the end of every iteration, so from the second
                    // database on it has to be created again here.
                    if (!Directory.Exists(saveDir))
                    {
                        Directory.CreateDirectory(saveDir);
                    }
                    string dbname = Path.GetFileName(dbpath);
                    string destPath = Path.Combine(saveDir, dbname);
                    // File.Copy without the overwrite flag throws if the target exists, so any
                    // copy left from an earlier run is removed first.
                    if (File.Exists(destPath))
                    {
                        File.Delete(destPath);
                    }
                    File.Copy(dbpath, destPath);
                    // The native routine works on the copy in saveDir. On success it is expected
                    // to leave its result at the copy's path with "_tmp" appended.
                    bRet = Eraserptr.EraserSqlistDB(destPath, dbname, saveDir) == 0;
                    if (!bRet)
                    {
                        Loger.WriteLine(dbpath + " EraserSqlitedb failed!", LogerLevel.Error);
                    }
                    else
                    {
                        string destPathtmp = destPath + "_tmp";
                        if (File.Exists(destPathtmp))
                        {
                            if (File.Exists(dbpath))
                            {
                                File.Delete(dbpath);
                            }
                            // The cleaned "_tmp" output replaces the original file at its backup
                            // location.
                            File.Copy(destPathtmp, dbpath);
                            // Paths that contain any of these three names still get the cleaned
                            // content, but their manifest entry is left unchanged.
                            if (bRet && !dbpath.ToLower().Contains("4f98687d8ab0d6d1a371110e6b7300f6e465bef2") &&
                                !dbpath.ToLower().Contains("303e04f2a5b473c5ca2127d65365db4c3e055c05") && !dbpath.ToLower().Contains("12b144c0bd44f2b3dffd9186d3f9c05b917cee25"))
                            {
                                bRet = BackupFilesManger.ModifyBackupControlManifest(dbpath, dbname, hash, verMajor);
                                if (!bRet)
                                {
                                    Loger.WriteLine(dbpath + " ModifyBackupControlManifest failed!", LogerLevel.Error);
                                }
                            }
                        }
                        else
                        {
                            Loger.WriteLine("EraserDelData failed, dump db is not exist", LogerLevel.Error);
                            bRet = false;
                        }
                    }
                    // The working folder is removed together with the copy and the "_tmp" output,
                    // so nothing from this database remains for the next one.
                    if (Directory.Exists(saveDir))
                    {
                        Directory.Delete(saveDir, true);
                    }
                }
                catch (Exception e)
                {
                    Loger.WriteLine("EraserDelData failed: " + e.Message, LogerLevel.Error);
                    bRet = false;
                }
                // One failed database does not stop the loop. It only makes the final result
                // false.
                bResult = bResult && bRet;
            }

            return bResult;
        }
        /// <summary>
        /// Always constructs a new wrapper and always reports true. Whether the wrapper's native
        /// handle was actually created is not checked here.
        /// </summary>
        public static bool ParseEraseriMobile(out IEraserSqlitedb Eraserptr)
        {
            bool bRet = true;
            Eraserptr = new IEraserSqlitedb();
            return bRet;
        }
    }
}
