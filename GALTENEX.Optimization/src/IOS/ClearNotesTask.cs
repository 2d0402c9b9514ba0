using System;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Deletes all notes from the notes database of the backup.
    /// </summary>
    class ClearNotesTask : SEAsyncExecuteTask
    {
        private IOSClearUpManager manager;

        public ClearNotesTask(IOSClearUpManager manager, SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            this.manager = manager;
        }

        protected override void OnExecute()
        {
            NoteDB noteDB = manager.noteDB;
            if (!noteDB.BeginWrite())
            {
                syncResult = SESyncResult.Failed;
                FireComplete();
                return;
            }

            OnProgress(40);
            try
            {
                syncResult = noteDB.Clear() ? SESyncResult.Success : SESyncResult.Failed;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "ClearNotesTask");
                syncResult = SESyncResult.Failed;
            }

            noteDB.EndWrite(syncResult == SESyncResult.Success);
            OnProgress(100);
            FireComplete();
        }
    }
}
