using System;
using GALTENEX.Optimization.IOS.COM;
using GALTENEX.Optimization.IOS.Interop;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// The device's backup service: restores a backup folder (BackupDir/UDID) to the device.
    /// </summary>
    public class MobileBackup2Servic
    {
        private SmartDevice device;
        private ITunesBackup iBackup;

        public MobileBackup2Servic(SmartDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Restores the backup in path (a folder named by the device's UDID); returns 0 or the error code.
        /// </summary>
        public int Restore(string path, ISEProgress progress)
        {
            BackupAndResotreProgressCall callback = percent =>
            {
                if (progress != null)
                {
                    progress.OnProgress(percent);
                }
                return 0;
            };
            return AppleMobileBackup.Restore(device.UDID, path, string.Empty, callback, out iBackup);
        }

        public void Stop()
        {
            if (iBackup != null)
            {
                iTunesBackupHelper.KillAppleMobileBackup(iBackup);
                iBackup = null;
            }
        }
    }
}
