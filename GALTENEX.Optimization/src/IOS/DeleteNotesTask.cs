using System;
using System.Collections;
using System.Collections.Generic;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Deletes the chosen notes (by id) from the notes database of the backup.
    /// </summary>
    class DeleteNotesTask : SEAsyncExecuteTask
    {
        private IOSClearUpManager manager;
        private ICollection deletingList;

        public DeleteNotesTask(ICollection deletingList, IOSClearUpManager manager, SESyncCompletedHandler callback, object userState)
            : base(manager, userState, callback)
        {
            this.manager = manager;
            this.deletingList = deletingList;
        }

        protected override void OnExecute()
        {
            NoteDB noteDB = manager.noteDB;
            if (deletingList == null || deletingList.Count == 0 || !noteDB.BeginWrite())
            {
                syncResult = SESyncResult.Failed;
                FireComplete();
                return;
            }

            syncResult = SESyncResult.Success;
            SEStepsNewProgress progress = new SEStepsNewProgress(this, deletingList.Count + 1);
            List<string> attachs = new List<string>();

            try
            {
                // the chosen notes carry their ids only: the database's own records say where they are
                List<NoteItem> notes = noteDB.GetAllNotes(null, false);
                progress.FireComplete();

                foreach (NoteItem chosen in deletingList)
                {
                    if (UserAbort)
                    {
                        syncResult = SESyncResult.Cancelled;
                        break;
                    }

                    NoteItem note = notes.Find(each => each.Id == chosen.Id);
                    if (note == null)
                    {
                        Loger.WriteLine("DeleteNotesTask: no note " + chosen.Id, LogerLevel.Error);
                    }
                    else
                    {
                        noteDB.FillNoteItem(note);
                        if (!noteDB.Delete(note))
                        {
                            syncResult = SESyncResult.Failed;
                            break;
                        }

                        if (note.SqlType == NoteType.New && !string.IsNullOrEmpty(note.ArtworkId) && note.IniCloud != 1)
                        {
                            attachs.Add(note.ArtworkId);
                        }
                    }

                    progress.FireComplete();
                }

                if (syncResult == SESyncResult.Success && attachs.Count > 0)
                {
                    noteDB.DeliOS9NoteAttachs(attachs.ToArray());
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "DeleteNotesTask");
                syncResult = SESyncResult.Failed;
            }

            noteDB.EndWrite(syncResult == SESyncResult.Success);
            progress.FinalComplete();
        }
    }
}
