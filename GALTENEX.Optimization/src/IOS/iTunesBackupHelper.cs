/*
 * Wraps ITunesBackup calls in try/catch so that failures are logged and returned as values instead
 * of thrown. The bool methods report true only when the call returns 0. The int methods pass the
 * raw code through, and -1 stands for an exception. Each method takes the ITunesBackup instance
 * from its caller, usually one made by CreateiTunesBackup.
 */
using System;
using GALTENEX.Optimization.IOS.COM;
using GALTENEX.Optimization.IOS.Interop;
using GALTENEX.Optimization.Tasks;
namespace GALTENEX.Optimization.IOS
{
    public static class iTunesBackupHelper
    {
        public static ITunesBackup CreateiTunesBackup()
        {
            ITunesBackup itunesBackup = new ITunesBackup();
            if (itunesBackup == null)
            {
                Loger.WriteLine("CreateiTunesBackup failed! ITunesBackup is null", LogerLevel.Error);
                throw new InvalidOperationException();
            }
            return itunesBackup;
        }

        /// <summary>
        /// A non-zero backup code is logged with its value before false is returned. An exception
        /// is logged by message and also gives false.
        /// </summary>
        public static bool BackupByiTunes(ITunesBackup iBackup, String uuid, String Savepath, BackupAndResotreProgressCall callProgress)
        {
            int nret = -1; 
            try
            {
                nret = iBackup.Backup(uuid, Savepath, callProgress);
                if(nret != 0)
                {
                    Loger.WriteLine("Backup failed is : " + nret.ToString(), LogerLevel.Error);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("BackupByiTunes failed: " + ex.Message, LogerLevel.Error);
                nret = -1;
            }
            return nret == 0;
        }

        /// <summary>
        /// This overload does not use iBackup. It starts the restore through
        /// AppleMobileBackup.Restore and returns that task. On an exception it logs the message and
        /// returns null, so callers must check for null before waiting on the task.
        /// </summary>
        public static ISEAsyncTask2 RestoreByiTunes(ITunesBackup iBackup, String uuid, String Savepath, String Password, SESyncCompletedHandler completed, object userState)
        {
            try
            {
                return AppleMobileBackup.Restore(uuid, Savepath, Password, completed, userState);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("RestoreByiTunes failed: " + ex.Message, LogerLevel.Error);
            }
            return null;
        }

        /// <summary>
        /// Returns the restore code unchanged, so callers can tell different failure codes apart.
        /// -1 means an exception was caught.
        /// </summary>
        public static int RestoreByiTunes(ITunesBackup iBackup, String uuid, String Savepath, String Password, BackupAndResotreProgressCall callProgress)
        {
            int nret = -1;
            try
            {
                nret = iBackup.Restore(uuid, Savepath, Password, callProgress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("RestoreByiTunes failed: " + ex.Message, LogerLevel.Error);
                nret = -1;
            }
            return nret;
        }
        public static bool ChangePasswordByiTunes(ITunesBackup iBackup, String uuid, String Oldpass, String Newpass)
        {
            int nret = -1;
            try
            {
                nret = iBackup.ChangePassword(uuid, Oldpass, Newpass);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ChangePasswordByiTunes failed: " + ex.Message, LogerLevel.Error);
                nret = -1;
            }

            return nret == 0;
        }
        /// <summary>
        /// Returns the raw code instead of a bool, unlike the change and add password helpers.
        /// </summary>
        public static int ClearPasswordByiTunes(ITunesBackup iBackup, String uuid, String Oldpass)
        {
            int nret = -1;
            try
            {
                nret = iBackup.ClearPassword(uuid, Oldpass);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ClearPasswordByiTunes failed: " + ex.Message, LogerLevel.Error);
                nret = -1;
            }

            return nret;
        }
        public static bool AddPasswordByiTunes(ITunesBackup iBackup, String uuid,  String Newpass)
        {
            int nret = -1;
            try
            {
                nret = iBackup.AddPassword(uuid, Newpass);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("AddPasswordByiTunes failed: " + ex.Message, LogerLevel.Error);
                nret = -1;
            }
            return nret == 0;
        }

        /// <summary>
        /// True only when the kill call returns 0. Exceptions are logged and reported as false.
        /// </summary>
        public static bool KillAppleMobileBackup(ITunesBackup iBackup)
        {
            int nret = -1;
            try
            {
                nret = iBackup.KillAppleMobileBackup();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("KillAppleMobileBackup failed: " + ex.Message, LogerLevel.Error);
                nret = -1;
            }
            return nret == 0;
        }
    }
}
