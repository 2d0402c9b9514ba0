/*
 * Removes every photo from the device photo database as one background task. It opens a write
 * session, collects each photo's path with a "Media/" prefix, clears the database, and then closes
 * the session with EndWrite. EndWrite receives whether the clear succeeded and the collected
 * paths. Once the session is open, EndWrite's return value alone decides the reported result, and
 * progress is reported at 50 and then 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    internal class ClearPhotosTask : SEAsyncExecuteTask
    {
        IOSClearUpManager manager;

        public ClearPhotosTask(IOSClearUpManager manager, SESyncCompletedHandler completed, object userState)
            : base(manager, userState, completed)
        {
            this.manager = manager;
        }

        protected override void OnExecute()
        {
            SyncResult = SESyncResult.Success;
            List<string> delPics = new List<string>();
            try
            {
                // If the session cannot be opened, the task completes as failed and EndWrite is
                // never called.
                if (!manager.photoDB.BeginWrite(true))
                {
                    this.syncResult = SESyncResult.Failed;
                    FireComplete();
                    return;
                }

                OnProgress(50);

                // The paths are read before ClearPhotos runs, while the records still exist.
                foreach (IPhotoInfo photo in manager.photoDB.GetAllPhotos())
                {
                    delPics.Add("Media/" + photo.Path);
                }
                if (!manager.photoDB.ClearPhotos())
                {
                    SyncResult = SESyncResult.Failed;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, false, "Clear Photos");
                SyncResult = SESyncResult.Failed;
            }

            // This runs even after an exception. The first argument tells EndWrite whether to
            // commit, and its return value replaces any result set above.
            if (manager.photoDB.EndWrite(SyncResult == SESyncResult.Success, delPics.ToArray()))
            {
                this.syncResult = SESyncResult.Success;
            }
            else
            {
                this.syncResult = SESyncResult.Failed;
            }
            OnProgress(100);
            FireComplete();
        }
    }
}
