/*
 * Deletes selected call-history records from the device backup database as an asynchronous task.
 * OnExecute opens the database under the device's backup folder, deletes each listed record by id
 * inside one write, and commits. It reports the outcome through SyncResult and calls FireComplete
 * on each exit path.
 */
using System;
using System.Collections.Generic;
using GALTENEX.Optimization.Tasks;
using System.Collections;
using System.IO;

namespace GALTENEX.Optimization.IOS
{
    class DeleteCallHistoryTask : SEAsyncExecuteTask
    {
        private SmartDevice device;
        private ICollection deleteList;

        public DeleteCallHistoryTask(SmartDevice device,ICollection list,SESyncCompletedHandler complete,object userState)
            : base(device, userState, complete)
        {
            this.device = device;
            this.complete = complete;
            this.deleteList = list;
        }

        protected override void OnExecute()
        {
            // Starts as success and is only ever set to failed afterwards.
            this.SyncResult = SESyncResult.Success;
            Loger.WriteLine("CallHistoryManage Begin Clear", LogerLevel.Trace);
            try
            {
                using (CallHistoryDB db = new CallHistoryDB(device, Path.Combine(device.BackupDir, device.UUID)))
                {
                    OnProgress(50);
                    if (db.BeginWrite())
                    {
                        // Each item must implement ICallHistory, or the foreach cast throws and
                        // the catch reports failure.
                        foreach (ICallHistory each in deleteList)
                        {
                            // The first failed delete ends the task at once, without calling
                            // EndWrite or reporting 100% progress.
                            if (!db.DeleteCallHistory((int)each.Id))
                            {
                                SyncResult = SESyncResult.Failed;
                                FireComplete();
                                return;
                            }
                        }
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
                // Also reached when BeginWrite or EndWrite failed, so progress reaches 100 even
                // for a failed result.
                OnProgress(100);
                FireComplete();
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
                Loger.WriteLine(ex, true, "CallHistoryManage Clear Task");
                SyncResult = SESyncResult.Failed;
                FireComplete();
            }
        }
    }
}
