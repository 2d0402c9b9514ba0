using System;
using System.IO;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Deletes all call history from the call history database of the backup.
    /// </summary>
    class ClearCallHistoryTask : SEAsyncExecuteTask
    {
        private SmartDevice device;

        public ClearCallHistoryTask(IOSClearUpManager manager, SafeIOSDevice device, SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            this.device = device.BaseDevice;
        }

        protected override void OnExecute()
        {
            SyncResult = SESyncResult.Success;
            Loger.WriteLine("CallHistoryManage Begin Clear All", LogerLevel.Trace);
            try
            {
                using (CallHistoryDB db = new CallHistoryDB(device, Path.Combine(device.BackupDir, device.UUID)))
                {
                    OnProgress(50);
                    if (db.BeginWrite() && db.Clear())
                    {
                        if (!db.EndWrite(true))
                        {
                            SyncResult = SESyncResult.Failed;
                        }
                    }
                    else
                    {
                        SyncResult = SESyncResult.Failed;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
                Loger.WriteLine(ex, true, "CallHistoryManage Clear All Task");
                SyncResult = SESyncResult.Failed;
            }
            OnProgress(100);
            FireComplete();
        }
    }
}
