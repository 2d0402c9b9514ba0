using System;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Deletes the whole Safari history from the history of the backup.
    /// </summary>
    class ClearBrowserHistoryTask : SEAsyncExecuteTask
    {
        private IOSClearUpManager manager;

        public ClearBrowserHistoryTask(IOSClearUpManager manager, SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            this.manager = manager;
        }

        protected override void OnExecute()
        {
            SafariHistoryFile history = manager.historyPlist;
            if (!history.BeginWrite())
            {
                syncResult = SESyncResult.Failed;
                FireComplete();
                return;
            }

            OnProgress(40);
            try
            {
                syncResult = history.Clear() ? SESyncResult.Success : SESyncResult.Failed;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "ClearBrowserHistoryTask");
                syncResult = SESyncResult.Failed;
            }

            history.EndWrite(syncResult == SESyncResult.Success);
            OnProgress(100);
            FireComplete();
        }
    }
}
