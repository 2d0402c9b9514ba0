using System;
using System.Collections;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Deletes the chosen Safari history pages (by address) from the history of the backup.
    /// </summary>
    class DeleteBrowserHistoryTask : SEAsyncExecuteTask
    {
        private IOSClearUpManager manager;
        private ICollection deletingList;

        public DeleteBrowserHistoryTask(IOSClearUpManager manager, ICollection deletingList, SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            this.manager = manager;
            this.deletingList = deletingList;
        }

        protected override void OnExecute()
        {
            SafariHistoryFile history = manager.historyPlist;
            if (deletingList == null || deletingList.Count == 0 || !history.BeginWrite())
            {
                syncResult = SESyncResult.Failed;
                FireComplete();
                return;
            }

            syncResult = SESyncResult.Success;
            SEStepsNewProgress progress = new SEStepsNewProgress(this, deletingList.Count);
            try
            {
                foreach (BrowserHistory page in deletingList)
                {
                    if (UserAbort)
                    {
                        syncResult = SESyncResult.Cancelled;
                        break;
                    }

                    if (!history.Delete(page.Url))
                    {
                        syncResult = SESyncResult.Failed;
                        break;
                    }

                    progress.FireComplete();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "DeleteBrowserHistoryTask");
                syncResult = SESyncResult.Failed;
            }

            history.EndWrite(syncResult == SESyncResult.Success);
            progress.FinalComplete();
        }
    }
}
