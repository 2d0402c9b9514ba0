/*
 * Runs a selective erase of an iOS device on a thread-pool thread, after waiting until no process
 * whose name contains applemobilebackup is running. Once the Find My iPhone pass succeeds, a chain
 * of steps goes through photos, contacts, notes, calendar and reminders, call history, Safari
 * history and bookmarks, messages and attachments. For each kind it first removes the items
 * selected in cmdmanger through ClearUpManager, then erases leftover deleted data through
 * WipeManager. Each async call reports back to OnDeleteExistDataFinished or
 * OnEraseDeletedDataFinished, which read the shared currentStep to learn which step finished, so
 * currentStep must be set before the call starts. Per-kind success flags collected along the way
 * decide whether the final restore runs, and integer codes for steps and results are written to
 * standard output throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
namespace GALTENEX.Optimization.IOS
{
    public class PartEraserManger
    {
        /// <summary>
        /// The step whose async work is in flight. Both completion callbacks switch on it, and
        /// StartEraserData and StartRestore set it before they start work.
        /// </summary>
        EraseDataStep currentStep;
        /// <summary>
        /// Handle of the latest async task. Each completion callback clears it first, and it is
        /// replaced whenever a new task starts.
        /// </summary>
        private ISEAsyncTask wipeTask;
        private CmdAnalyze cmdmanger;
        /// <summary>
        /// Raised by Cancel, by Dispose, by a cancelled Find My iPhone pass, or by a restore check
        /// with no successful kind. The wait loop, StartEraserData, GotoNextStep, StartRestore and
        /// the callbacks check it and stop the chain.
        /// </summary>
        private bool bCancel;
        /// <summary>
        /// Per-kind results. The exist flags record removal of selected items, and the delete flags
        /// record erasure of deleted data. SetSuccessEraseCount counts a kind as successful only
        /// when both values passed for it are true.
        /// </summary>
        private bool deleteCalendarReminderSuccess;
        private bool existPhotoSuccess;
        private bool deletePhotoSuccess;
        private bool existContactSuccess;
        private bool deleteContactSuccess;
        private bool existNoteSuccess;
        private bool deleteNoteSuccess;
        private bool existCalllogSuccess;
        private bool deleteCalllogSuccess;
        private bool existSafariHistorySuccess;
        private bool deleteBookmarkSuccess;
        private bool existMsgAttachSuccess;
        private bool existMessageSuccess;
        private bool deleteSmsSuccess;
        private bool existThreadSuccess;
        /// <summary>
        /// Tracks which individual SMS deletion EraseMessage has started: 1 after the thread list,
        /// 2 after the item list. OnDeleteExistDataFinished uses the value 1 to tell a finished
        /// thread deletion from a finished item deletion. It starts at zero and is only ever
        /// incremented.
        /// </summary>
        private int smsDeleteStatus;
        private bool WaitBackupFinished;
        /// <summary>
        /// Result handed to GotoNextStep. The skip paths in the Safari, calendar and message steps
        /// pass it unchanged, so a skipped step reports whatever result the previous step left. It
        /// starts true.
        /// </summary>
        private bool bResult = true;
        /// <summary>
        /// Both counters are filled by SetSuccessEraseCount and are never reset.
        /// </summary>
        private int totalEraseCount;
        private int successEraseCount;

        private SafeIOSDevice devicemanger;
        /// <summary>
        /// Only stores the device and the parsed command; nothing runs until StartWipe.
        /// </summary>
        public PartEraserManger(SafeIOSDevice dev, CmdAnalyze cmd)
        {
            devicemanger = dev;
            cmdmanger = cmd;
            bCancel = false;
            currentStep = EraseDataStep.None;
            WaitBackupFinished = false;
        }
        /// <summary>
        /// Only raises the flag. The running task is not stopped here, but its completion callback
        /// returns early and no further step starts.
        /// </summary>
        public void Cancel()
        {
            bCancel = true;
        }
        /// <summary>
        /// Does nothing beyond Cancel.
        /// </summary>
        public void Dispose()
        {
            Cancel();
        }
        /// <summary>
        /// Returns at once; the work runs on a thread-pool thread. With OpenFindMyiPhone, the Find
        /// My iPhone pass runs first and its callback starts the step chain at Photo. Any other
        /// category is handed straight to PartWipe with OnEraseDeletedDataFinished, and no step
        /// chain starts from here.
        /// </summary>
        public void StartWipe(WipeSomeCategory wipeCategory)
        {
            ThreadPool.QueueUserWorkItem(delegate (object obj)
            {
                // Checked once before the loop, so no sleep happens when no backup process is
                // running.
                WaitBackupFinished = CheckBackupFinished();

                Loger.WriteLine(string.Format("BackupFinished-{0}, isStopErase - {1}", WaitBackupFinished, bCancel), LogerLevel.All);
                
                // Polls every five seconds until the backup process is gone or Cancel is called.
                // There is no timeout.
                while (!WaitBackupFinished && !bCancel)
                {
                    WaitBackupFinished = CheckBackupFinished();
                    if (WaitBackupFinished)
                    {
                        break;
                    }
                    Thread.Sleep(5000);
                    Loger.WriteLine("Wait For Backup Finished........", LogerLevel.All);
                }
                Loger.WriteLine("Start Find iPhone.....", LogerLevel.All);
                // A cancel during the wait ends the work before any wipe starts.
                if (bCancel)
                {
                    return;
                }
                if (wipeCategory == WipeSomeCategory.OpenFindMyiPhone)
                {
                    // Reports the selected kinds before the Find My iPhone pass. The Success
                    // branch of FindiPhoneCompleted reports them again.
                    devicemanger.ClearUpManager.ReportWipeType(cmdmanger.CheckPrivacyKinds, cmdmanger.CheckDeleteKinds);

                    wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.OpenFindMyiPhone, FindiPhoneCompleted, null, null, true);
                }
                else
                {
                    // Which completion branch runs depends on currentStep. It stays None from the
                    // constructor unless a caller sets CurErasePartStep, for example to Fill or
                    // ImportPhotoLibrary.
                    wipeTask = devicemanger.WipeManager.PartWipe(wipeCategory, OnEraseDeletedDataFinished, null, null, true);

                    if (wipeCategory == WipeSomeCategory.WipeData)
                    {
                        //fill data, report progress
                        wipeTask.ProgressChanged -= OnFillDataProgress;
                        // Removing the handler before adding it keeps it from being attached twice
                        // to the same task.
                        wipeTask.ProgressChanged += OnFillDataProgress;
                    }
                }
            });
        }

        /// <summary>
        /// Writes each progress percentage of the WipeData task to standard output.
        /// </summary>
        private void OnFillDataProgress(object sender, ProgressChangedEventArgs e)
        {
            Console.WriteLine(e.ProgressPercentage);
        }
        /// <summary>
        /// Scans every local process and returns false if any lower-cased process name contains
        /// applemobilebackup. A process whose name cannot be read throws inside the try, is
        /// skipped, and does not hold the wipe back.
        /// </summary>
        private bool CheckBackupFinished()
        {
            bool iffinished = true;
            Process[] pros = Process.GetProcesses();
            foreach (Process pro in pros)
            {
                try
                {
                    if (pro != null && pro.Id > 0 && pro.ProcessName.ToLower().Contains("applemobilebackup"  ))
                    {
                        iffinished = false;
                    }
                }
                catch
                {

                }
            }
            return iffinished;
        }
        /// <summary>
        /// Callback for the Find My iPhone pass. On Failed it writes -37, waits five seconds and
        /// starts the pass again with itself as callback, so it keeps retrying until success or
        /// cancel. On Success it starts the chain at Photo. On Cancelled it raises bCancel so no
        /// later step runs. An exception is logged and ends the chain.
        /// </summary>
        private void FindiPhoneCompleted(object sender, SESyncCompletedEventArgs e)
        {
            Loger.WriteLine("FindiPhoneCompleted , result: " + (e.Result == SESyncResult.Success).ToString(),LogerLevel.All);
            try
            {
                wipeTask = null;
                switch (e.Result)
                {
                    case SESyncResult.Failed:
                        Console.WriteLine(-37);
                        System.Threading.Thread.Sleep(5000);
                        // Checked after the sleep, so a cancel during the wait stops the retry.
                        if (bCancel)
                        { return; }
                        wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.OpenFindMyiPhone, FindiPhoneCompleted, null, null,false);
                        break;
                    case SESyncResult.Success:
                        if (bCancel)
                        { return; }
                        devicemanger.ClearUpManager.ReportWipeType(cmdmanger.CheckPrivacyKinds, cmdmanger.CheckDeleteKinds);
                        // Writes the Photo step number before the chain begins, the same kind of
                        // step code GotoNextStep writes for later steps.
                        Console.WriteLine((int)EraseDataStep.Photo);
                        StartEraserData(EraseDataStep.Photo);
                        break;
                    case SESyncResult.Cancelled:
                        Loger.WriteLine("FindiPhoneCompleted, user cancel", LogerLevel.All);
                        bCancel = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("FindiPhoneCompleted failed: " + ex,LogerLevel.Error);
            }
        }
        /// <summary>
        /// Starts the message step. With all SMS checked, one ClearAll covers threads and items.
        /// Otherwise it works through the thread list, then the item list, then the deleted-message
        /// wipe, each only when it has something to do. An empty list counts as success for that
        /// part, and with nothing selected at all the step is skipped with the current bResult.
        /// Example: no threads and three items gives status 2, existThreadSuccess true, and an item
        /// Delete.
        /// </summary>
        private void EraseMessage()
        {
            if (cmdmanger.isCheckAllSms)
            {
                wipeTask = devicemanger.ClearUpManager.ClearAll(ClearUpType.SMS, OnDeleteExistDataFinished, null);
                return;
            }

            // Becomes 1, so the callback treats the next completion as the thread deletion.
            smsDeleteStatus++;
            if (cmdmanger.smsthreadlist.Count > 0)
            {
                //delete all checked sms thread , whether the thread has sent or received message, so clear
                wipeTask = devicemanger.ClearUpManager.Delete(ClearUpType.SMS, cmdmanger.smsthreadlist, OnDeleteExistDataFinished, null);
                return;
            }
            existThreadSuccess = true;

            // Becomes 2, so a completion after this point goes to the item branch of the callback.
            smsDeleteStatus++;
            if (cmdmanger.smsitemlist.Count > 0)
            {
                //delete all checked sms , the message has been sent or received
                wipeTask = devicemanger.ClearUpManager.Delete(ClearUpType.SMS, cmdmanger.smsitemlist, OnDeleteExistDataFinished, null);
                return;
            }
            existMessageSuccess = true;

            // Reached only when neither list had items; both exist flags are already true here.
            if ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.Messages) == WipeSomeCategory.Messages)
            {
                wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Messages, OnEraseDeletedDataFinished, null, null,false);
                return;
            }
            GotoNextStep(bResult, EraseDataStep.MsgAttach);
        }
        /// <summary>
        /// Attachments use the SMS clear-up type, and their completion lands in the MsgAttach
        /// branch of OnDeleteExistDataFinished. With an empty attachment list, or when the
        /// whole-SMS condition holds, it writes 0 and goes straight to StartRestore.
        /// </summary>
        private void EraseMsgAttach()
        {
            if (cmdmanger.attachlist.Count > 0)
            {
                //if check all sms, but when delete exist sms failed , so delete attachs , 
                //if successed before continue
                if (!(cmdmanger.isCheckAllSms && existThreadSuccess && deleteSmsSuccess))
                {
                    wipeTask = devicemanger.ClearUpManager.Delete(ClearUpType.SMS, cmdmanger.attachlist, OnDeleteExistDataFinished, null);
                    return;
                }
            }
            Console.WriteLine(0);
            StartRestore();
        }
        /// <summary>
        /// History runs first through ClearUpManager, and on success the callback wipes bookmarks.
        /// Bookmarks alone run only when history is not selected. In that case
        /// existSafariHistorySuccess is set true, so the history part that never ran does not count
        /// as a failure.
        /// </summary>
        private void EraseSafariBookMarkAndHistory()
        {
            //delete history
            if ((cmdmanger.CheckPrivacyKinds & ClearUpType.BrowserHistory) == ClearUpType.BrowserHistory)
            {
                if (cmdmanger.isCheckAllSafariHistory)
                {
                    wipeTask = devicemanger.ClearUpManager.ClearAll(ClearUpType.BrowserHistory, OnDeleteExistDataFinished, null);
                    return;
                }
                else
                {
                    wipeTask = devicemanger.ClearUpManager.Delete(ClearUpType.BrowserHistory, cmdmanger.safarihistorylist, OnDeleteExistDataFinished, null);
                    return;
                }
            }
            //delete bookmark
            if ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.SafariBookmark) == WipeSomeCategory.SafariBookmark)
            {
                existSafariHistorySuccess = true;
                wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.SafariBookmark, OnEraseDeletedDataFinished, null, null,false);
                return;
            }

            // The skip path passes bResult, the previous step's result.
            GotoNextStep(bResult, EraseDataStep.Message);
        }

        /// <summary>
        /// Calendar and reminders have no selected-items phase; only the deleted-data wipe runs.
        /// GetEraseDataResult passes true for its exist part.
        /// </summary>
        private void EraseCalendarReminder()
        {
            if ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.CalendarAndReminder) == WipeSomeCategory.CalendarAndReminder)
            {
                wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.CalendarAndReminder, OnEraseDeletedDataFinished, null, null,false);
                return;
            }
            GotoNextStep(bResult, EraseDataStep.CallHistory);
        }

        /// <summary>
        /// Shared body for the photo, contact, note and call-history steps. If the kind is selected
        /// for clean-up, the selected items (or all of them when isAllChecked) are removed first,
        /// and the callback chains the deleted-data wipe. If only deleted data is selected, the
        /// exist flag is set true and the wipe starts directly. Otherwise the step is skipped with
        /// a true result. Example: Contacts only in CheckDeleteKinds gives existContactSuccess
        /// true, then the wipe result alone decides bResult.
        /// </summary>
        private void EraseData(EraseDataStep step, EraseDataStep nextStep, ICollection checkedList, ClearUpType curClearUpType, WipeSomeCategory curDeteledDataType, bool isAllChecked)
        {
            // Bit test: true only when every bit of curClearUpType is set in CheckPrivacyKinds.
            if ((cmdmanger.CheckPrivacyKinds & curClearUpType) == curClearUpType)
            {
                Loger.WriteLine(string.Format("StartEraseData: curClearupType is {0}, isAllCheck {1}", curClearUpType, isAllChecked), LogerLevel.All);
            
                if (isAllChecked )
                {                 
                    wipeTask = devicemanger.ClearUpManager.ClearAll(curClearUpType, OnDeleteExistDataFinished, null);
                    return;
                }
                wipeTask = devicemanger.ClearUpManager.Delete(curClearUpType, checkedList, OnDeleteExistDataFinished, null);
                return;
            }

            if ((cmdmanger.CheckDeleteKinds & curDeteledDataType) == curDeteledDataType)
            {
                Loger.WriteLine("StartEraseData: curDeletedDataType is: " + curDeteledDataType, LogerLevel.All);
                // Setting the exist flag true keeps the later both-flags check from failing for a
                // phase that never ran.
                switch (step)
                {
                    case EraseDataStep.Photo:
                        existPhotoSuccess = true;
                        break;
                    case EraseDataStep.Contact:
                        existContactSuccess = true;
                        break;
                    case EraseDataStep.Note:
                        existNoteSuccess = true;
                        break;
                    case EraseDataStep.CallHistory:
                        existCalllogSuccess = true;
                        break;
                }
                wipeTask = devicemanger.WipeManager.PartWipe(curDeteledDataType, OnEraseDeletedDataFinished, null, null,false);
                return;
            }
            // Nothing is selected for this kind, so the step reports success and moves on.
            GotoNextStep(true, nextStep);
        }
        /// <summary>
        /// Entry point of every step. It sets currentStep before any async call so the callbacks
        /// route correctly. It then either hands off to a step-specific method or fills in the
        /// kind, list, all-checked flag and following step for EraseData. The order is Photo,
        /// Contact, Note, CalendarReminder, CallHistory, SafariBookMarkAndHistory, Message,
        /// MsgAttach.
        /// </summary>
        public void StartEraserData(EraseDataStep step)
        {

            if (bCancel)
            {
                return;
            }
            Loger.WriteLine("StartEraseData, the Current step is: " + step, LogerLevel.All);
            currentStep = step;
            ClearUpType curClearUpType = ClearUpType.None;
            WipeSomeCategory curDeteledDataType = WipeSomeCategory.None;
            ICollection checkedList = null;
            EraseDataStep nextStep = EraseDataStep.Photo;
            bool isAllChecked = false;
            switch (step)
            {
                case EraseDataStep.Photo:
                    curClearUpType = ClearUpType.Photo;
                    curDeteledDataType = WipeSomeCategory.Photo;
                    checkedList = cmdmanger.photolist;
                    nextStep = EraseDataStep.Contact;
                    isAllChecked = cmdmanger.isCheckAllPhotos;
                    break;
                case EraseDataStep.Contact: 
                    curClearUpType = ClearUpType.Contact;
                    curDeteledDataType = WipeSomeCategory.Contacts;
                    checkedList = cmdmanger.contactlist;
                    nextStep = EraseDataStep.Note;
                    isAllChecked = cmdmanger.isCheckAllContacts;
                    break;
                case EraseDataStep.Note:
                    curClearUpType = ClearUpType.Note;
                    curDeteledDataType = WipeSomeCategory.Notes;
                    checkedList = cmdmanger.notelist;
                    nextStep = EraseDataStep.CalendarReminder;
                    isAllChecked = cmdmanger.isCheckAllNotes;
                    break;
                case EraseDataStep.CalendarReminder:
                    EraseCalendarReminder();
                    return;
                case EraseDataStep.CallHistory:
                    curClearUpType = ClearUpType.CallHistory;
                    curDeteledDataType = WipeSomeCategory.CallHistory;
                    checkedList = cmdmanger.callhistoryList;
                    nextStep = EraseDataStep.SafariBookMarkAndHistory;
                    isAllChecked = cmdmanger.isCheckAllCallLogs;
                    break;
                case EraseDataStep.SafariBookMarkAndHistory:
                    EraseSafariBookMarkAndHistory();
                    return;
                case EraseDataStep.Message:
                    EraseMessage();
                    return;
                case EraseDataStep.MsgAttach:
                    EraseMsgAttach();
                    return;
                default:
                    break;
            }
            EraseData(step, nextStep, checkedList, curClearUpType, curDeteledDataType, isAllChecked);

        }
        /// <summary>
        /// Tallies the per-kind results, then restores only if at least one counted kind fully
        /// succeeded. Example: photos and contacts are selected, both photo flags are true, and the
        /// contact erase failed; that gives total 2 and success 1, so the restore runs. With
        /// success 0 it raises bCancel, writes its failure code and stops.
        /// </summary>
        private void StartRestore()
        {
            GetEraseDataResult();
            if (bCancel)
            {
                return; 
            }
            if (successEraseCount <= 0)
            {
                bCancel = true;
                Loger.WriteLine("Before Resotre, eraser all failed!", LogerLevel.Error);
                Console.WriteLine(-2000);//"restore failed";
                return;
            }
            if (bCancel)
            {
                return;
            }
            // Set before Restore so the property reports Restore while it runs. OnRestoreCompleted
            // does not switch on it.
            currentStep = EraseDataStep.Restore;
            Console.WriteLine((int)currentStep);
            wipeTask = devicemanger.ClearUpManager.Restore(OnRestoreCompleted, null);
        }

        /// <summary>
        /// On success it writes 0. On failure it logs the error code and writes -1 followed by
        /// -2000.
        /// </summary>
        private void OnRestoreCompleted(object sender, SESyncCompletedEventArgs e)
        {
            wipeTask = null;
            if (bCancel)
            {
                return;
            }
            if (e.Result == SESyncResult.Success)
            {
                System.Console.WriteLine(0);
                return;
            }
            Loger.WriteLine("OnRestoreCompleted failed: " + e.ErrorCode, LogerLevel.Error);
            System.Console.WriteLine(-1);
            System.Console.WriteLine(-2000);//"restore failed";
        }
        /// <summary>
        /// Feeds each kind's selection and flags to SetSuccessEraseCount. Safari uses the history
        /// list and history all-checked flag with the bookmark category, and messages use only the
        /// thread list. Calendar passes no list, so it counts only when selected in
        /// CheckDeleteKinds and succeeds on its wipe flag alone. Attachments pass true for the wipe
        /// part and succeed on existMsgAttachSuccess alone.
        /// </summary>
        private void GetEraseDataResult()
        {
            SetSuccessEraseCount(WipeSomeCategory.Photo, cmdmanger.photolist, cmdmanger.isCheckAllPhotos, existPhotoSuccess, deletePhotoSuccess);
            SetSuccessEraseCount(WipeSomeCategory.Contacts, cmdmanger.contactlist, cmdmanger.isCheckAllContacts, existContactSuccess, deleteContactSuccess);
            SetSuccessEraseCount(WipeSomeCategory.Notes, cmdmanger.notelist, cmdmanger.isCheckAllNotes, existNoteSuccess, deleteNoteSuccess);
            SetSuccessEraseCount(WipeSomeCategory.CallHistory, cmdmanger.callhistoryList, cmdmanger.isCheckAllCallLogs, existCalllogSuccess, deleteCalllogSuccess);
            SetSuccessEraseCount(WipeSomeCategory.SafariBookmark, cmdmanger.safarihistorylist, cmdmanger.isCheckAllSafariHistory, existSafariHistorySuccess, deleteBookmarkSuccess);
            SetSuccessEraseCount(WipeSomeCategory.Messages, cmdmanger.smsthreadlist, cmdmanger.isCheckAllSms, existMessageSuccess, deleteSmsSuccess);
            SetSuccessEraseCount(WipeSomeCategory.MsgAttach, cmdmanger.attachlist, cmdmanger.isCheckAllMsgAttachs, existMsgAttachSuccess, true);
            SetSuccessEraseCount(WipeSomeCategory.CalendarAndReminder, null, false, true, deleteCalendarReminderSuccess);
        }

        /// <summary>
        /// A kind is counted when all its items were checked, or its list has items, or its
        /// category is in CheckDeleteKinds, tested in that order. A counted kind adds to
        /// successEraseCount only when both flags are true. A kind matching none of these is
        /// neither logged nor counted. Example: photos all checked, exist true and erase false
        /// gives total +1 and success +0.
        /// </summary>
        private void SetSuccessEraseCount(WipeSomeCategory step, ICollection datalist, bool isAllCheck, bool existDelete, bool deleteErase)
        {
            string message = string.Empty;
            bool bPrint = false;
            if (isAllCheck)
            {
                bPrint = true;
                message = string.Format("Check {0}, Count is: all,  Delete exist :{1}, Eraser deleted {2}", step.ToString(), existDelete, deleteErase);
            }
            else if (datalist != null && datalist.Count > 0)
            {
                bPrint = true;
                message = string.Format("Check {0}, Count is: {1},  Delete exist :{2}, Eraser deleted {3}", step.ToString(), datalist.Count, existDelete, deleteErase);
            }
            else if ((step & cmdmanger.CheckDeleteKinds) == step)
            {
                bPrint = true;
                message = string.Format("Check {0}, Only Erase deleted data, Eraser  {1}", step, deleteErase);
            }

            if (bPrint)
            {
                Loger.WriteLine(message, LogerLevel.All);
                totalEraseCount++;
                if (existDelete == true && deleteErase == true)
                {
                    successEraseCount++;
                }
            }

        }
        /// <summary>
        /// Completion of every selected-item removal. It records the exist flag for currentStep and
        /// usually chains the deleted-data wipe of the same kind, which ends in
        /// OnEraseDeletedDataFinished. When it cannot go on, it records failure and calls
        /// GotoNextStep itself. It returns early after a cancel.
        /// </summary>
        private void OnDeleteExistDataFinished(object sender, SESyncCompletedEventArgs e)
        {
            wipeTask = null;
            if (bCancel)
            {
                return;
            }
            Loger.WriteLine(string.Format("OnDeleteExistDataFinished, Error Text:{0}, Error Code:{1}", e.ErrorText, e.ErrorCode), LogerLevel.All);
            switch (currentStep)
            {
                case EraseDataStep.Photo:
                    existPhotoSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnDeleteExistDataFinished, exist Photo result: " + existPhotoSuccess.ToString(), LogerLevel.All);
                    // The wipe still runs after a failed removal when deleted photos are also
                    // selected. After a successful removal it runs even if deleted photos were not
                    // selected.
                    if (existPhotoSuccess || ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.Photo) == WipeSomeCategory.Photo))
                    {
                        wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Photo, OnEraseDeletedDataFinished, null, null,false);
                    }
                    else
                    {
                        // Assigns false to both the erase flag and bResult, so this kind and the
                        // reported step both fail.
                        bResult = deletePhotoSuccess = false;
                        GotoNextStep(bResult, EraseDataStep.Contact);
                    }

                    break;
                case EraseDataStep.Contact:
                    existContactSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnDeleteExistDataFinished, exist Contact result: " + existContactSuccess.ToString(), LogerLevel.All);
                    if (existContactSuccess || ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.Contacts) == WipeSomeCategory.Contacts))
                    {
                        wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Contacts, OnEraseDeletedDataFinished, null, null,false);
                    }
                    else
                    {
                        bResult = deleteContactSuccess = false;
                        GotoNextStep(bResult, EraseDataStep.Note);
                    }

                    break;
                case EraseDataStep.Note:
                    existNoteSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnDeleteExistDataFinished, exist Note result: " + existNoteSuccess.ToString(), LogerLevel.All);
                    if (existNoteSuccess || ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.Notes) == WipeSomeCategory.Notes))
                    {
                        wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Notes, OnEraseDeletedDataFinished, null, null,false);
                    }
                    else
                    {
                        bResult = deleteNoteSuccess = false;
                        GotoNextStep(bResult, EraseDataStep.CalendarReminder);
                    }
                    break;
                case EraseDataStep.CallHistory:
                    existCalllogSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnDeleteExistDataFinished, exist CallHistory result: " + existCalllogSuccess.ToString(), LogerLevel.All);
                    if (existCalllogSuccess || ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.CallHistory) == WipeSomeCategory.CallHistory))
                    {
                        wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.CallHistory, OnEraseDeletedDataFinished, null, null,false);
                    }
                    else
                    {
                        bResult = deleteCalllogSuccess = false;
                        GotoNextStep(bResult, EraseDataStep.SafariBookMarkAndHistory);
                    }

                    break;
                case EraseDataStep.SafariBookMarkAndHistory:
                    existSafariHistorySuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnDeleteExistDataFinished, exist SafariHistory result: " + existSafariHistorySuccess.ToString(), LogerLevel.All);
                    // Unlike the other kinds, the bookmark wipe here runs only after a successful
                    // history removal and does not check CheckDeleteKinds.
                    if (existSafariHistorySuccess)
                    {
                        wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.SafariBookmark, OnEraseDeletedDataFinished, null, null,false);
                    }
                    else
                    {
                        bResult = existSafariHistorySuccess = false;
                        GotoNextStep(bResult, EraseDataStep.Message);
                    }
                    break;
                case EraseDataStep.Message:
                    if (cmdmanger.isCheckAllSms)
                    {
                        //Delete all : thread and sms
                        existMessageSuccess = existThreadSuccess = (e.Result == SESyncResult.Success);
                        Loger.WriteLine("OnDeleteExistDataFinished, all exist SmsThread result: " + existThreadSuccess.ToString(), LogerLevel.All);
                        if (existThreadSuccess)
                        {
                            Loger.WriteLine("OnDeleteExistDataFinished, deleted message start all.......", LogerLevel.All);
                            wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Messages, OnEraseDeletedDataFinished, null, null,false);
                        }
                        else
                        {
                            bResult = existThreadSuccess = false;
                            GotoNextStep(bResult, EraseDataStep.MsgAttach);
                        }
                        break;
                    }
                    else
                    {
                        // A value of 1 means the thread-list deletion just ended. The item list,
                        // if any, is deleted next, with this same callback.
                        if (smsDeleteStatus == 1)
                        {
                            existThreadSuccess = (e.Result == SESyncResult.Success);
                            smsDeleteStatus++;
                            if (cmdmanger.smsitemlist.Count > 0)
                            {
                                wipeTask = devicemanger.ClearUpManager.Delete(ClearUpType.SMS, cmdmanger.smsitemlist, OnDeleteExistDataFinished, null);
                                break;
                            }
                            else
                            {
                                // An empty item list counts as success for the item part. bResult
                                // is set true here and then overwritten with false below if the
                                // thread deletion failed.
                                bResult = existMessageSuccess = true;
                                if (existThreadSuccess)
                                {
                                    wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Messages, OnEraseDeletedDataFinished, null, null,false);
                                    break;
                                }
                                else
                                {
                                    bResult = false;
                                    GotoNextStep(bResult, EraseDataStep.MsgAttach);
                                }
                                break;
                            }
                        }
                        else
                        {
                            // Any status other than 1 means the item deletion just ended.
                            existMessageSuccess = (e.Result == SESyncResult.Success);

                            Loger.WriteLine("OnDeleteExistDataFinished, deleted message item result: " + existMessageSuccess.ToString(), LogerLevel.All);
                            // Either part succeeding is enough to run the deleted-message wipe.
                            if (existMessageSuccess || existThreadSuccess)
                            {
                                wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Messages, OnEraseDeletedDataFinished, null, null,false);
                            }
                            else
                            {
                                bResult = false;
                                GotoNextStep(bResult, EraseDataStep.MsgAttach);
                            }
                        }
                    }
                    break;
                case EraseDataStep.MsgAttach:
                    existMsgAttachSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnDeleteExistDataFinished, delete msgAttach result: " + existMsgAttachSuccess.ToString(), LogerLevel.All);
                    if (existMsgAttachSuccess)
                    {
                        // After attachments, the wipe runs for the Messages category. Its
                        // completion goes to the MsgAttach branch of OnEraseDeletedDataFinished,
                        // because currentStep is still MsgAttach.
                        wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.Messages, OnEraseDeletedDataFinished, null, null,false);
                    }
                    else
                    {
                        // Attachment removal failed, so -1 is written and the restore check
                        // follows directly without a wipe.
                        Console.WriteLine(-1);
                        StartRestore();
                    }

                    break;
            }
        }
        /// <summary>
        /// Completion of every WipeManager pass. For chain steps it records the erase flag,
        /// combines it with the exist flag into bResult, and moves on through GotoNextStep.
        /// MsgAttach ends the chain by calling StartRestore. ImportPhotoLibrary and Fill only write
        /// result codes, and they are reached only when currentStep holds those values.
        /// </summary>
        private void OnEraseDeletedDataFinished(object sender, SESyncCompletedEventArgs e)
        {
            wipeTask = null;
            if (bCancel)
            {
                return;
            }
            Loger.WriteLine(string.Format("OnEraseDeletedDataFinished, Error Text:{0}, Error Code:{1}", e.ErrorText, e.ErrorCode), LogerLevel.All);
            switch (currentStep)
            {
                case EraseDataStep.Photo:
                    deletePhotoSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete Photo result: " + deletePhotoSuccess.ToString(), LogerLevel.All);
                    bResult = existPhotoSuccess && deletePhotoSuccess;
                    GotoNextStep(bResult, EraseDataStep.Contact);

                    break;
                case EraseDataStep.Contact:
                    deleteContactSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete Contact result: " + deleteContactSuccess.ToString(), LogerLevel.All);
                    bResult = existContactSuccess && deleteContactSuccess;
                    GotoNextStep(bResult, EraseDataStep.Note);
                    break;
                case EraseDataStep.Note:
                    deleteNoteSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete Note result: " + deleteNoteSuccess.ToString(), LogerLevel.All);
                    bResult = existNoteSuccess && deleteNoteSuccess;
                    GotoNextStep(bResult, EraseDataStep.CalendarReminder);
                    break;
                case EraseDataStep.CalendarReminder:
                    deleteCalendarReminderSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete CalendarReminder result: " + deleteCalendarReminderSuccess.ToString(), LogerLevel.All);
                    // Calendar has no exist phase, so only the wipe result counts.
                    bResult = deleteCalendarReminderSuccess;
                    GotoNextStep(bResult, EraseDataStep.CallHistory);
                    break;
                case EraseDataStep.CallHistory:
                    deleteCalllogSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete CallHistory result: " + deleteCalllogSuccess.ToString(), LogerLevel.All);
                    bResult = existCalllogSuccess && deleteCalllogSuccess;
                    GotoNextStep(bResult, EraseDataStep.SafariBookMarkAndHistory);

                    break;
                case EraseDataStep.SafariBookMarkAndHistory:
                    deleteBookmarkSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete SafariBookMarkAndHistory result: " + deleteBookmarkSuccess.ToString(), LogerLevel.All);
                    bResult = existSafariHistorySuccess && deleteBookmarkSuccess;
                    GotoNextStep(bResult, EraseDataStep.Message);

                    break;
                case EraseDataStep.Message:
                    deleteSmsSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete Message result: " + deleteSmsSuccess.ToString(), LogerLevel.All);
                    // All three message parts must succeed for the step to report 0.
                    bResult = existThreadSuccess && existMessageSuccess && deleteSmsSuccess;
                    GotoNextStep(bResult, EraseDataStep.MsgAttach);
                    break;
                case EraseDataStep.MsgAttach:
                    // Stores into existMsgAttachSuccess, the one flag GetEraseDataResult uses for
                    // attachments.
                    existMsgAttachSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, delete MsgAttach result: " + existMsgAttachSuccess.ToString(), LogerLevel.All);
                    if (existMsgAttachSuccess)
                    {
                        Console.WriteLine(0);
                    }
                    else
                    {
                        Console.WriteLine(-1);
                    }
                    // The restore check runs whatever the attachment result.
                    StartRestore();
                    break;
                case EraseDataStep.ImportPhotoLibrary:
                    bool resultSuccess = (e.Result == SESyncResult.Success);

                    Loger.WriteLine("OnEraseDeletedDataFinished, ImportPhotoLibrary result: " + resultSuccess.ToString(), LogerLevel.All);
                    if (resultSuccess)
                    {
                        Console.WriteLine(0);
                    }
                    else
                    {
                        Loger.WriteLine("ImportPhotoLibrary failed!", LogerLevel.Error);
                        Console.WriteLine(-1);
                        System.Console.WriteLine(-2000);
                    }
                    break;
                case EraseDataStep.Fill:
                    bool resultsuccess = e.Result == SESyncResult.Success;
                    //delete the fill data dir
                    devicemanger.BaseDevice.FileSystem.DeleteDirectory("/" + "ws_wipedata", true);
                    devicemanger.BaseDevice.FileSystem.DeleteDirectory("/"+"ws_wipedatas", true);
                    Loger.WriteLine("OnEraseDeletedDataFinished, fill data result: " + resultsuccess.ToString(), LogerLevel.All);
                    if (resultsuccess)
                    {
                        Console.WriteLine(0);
                        Console.WriteLine(2013);
                    }
                    else
                    {
                        Loger.WriteLine("FillData failed!", LogerLevel.Error);
                        Console.WriteLine(-1);
                        System.Console.WriteLine(-2000);
                    }
                    break;
                default:
                    break;
            }
        }
        private void WipeBookMark(bool lastStepResult)
        {
            if (bCancel)
            {
                return;
            }
            if ((cmdmanger.CheckDeleteKinds & WipeSomeCategory.SafariBookmark) == WipeSomeCategory.SafariBookmark)
            {
                wipeTask = devicemanger.WipeManager.PartWipe(WipeSomeCategory.SafariBookmark, OnEraseDeletedDataFinished, null, null,false);
                return;
            }
            GotoNextStep(lastStepResult, EraseDataStep.Message);
        }
        /// <summary>
        /// Writes 0 or -1 for the finished step, then the next step's number, and starts that step
        /// on the same thread. The chain therefore advances by nested calls through StartEraserData
        /// and the callbacks rather than by a loop.
        /// </summary>
        private void GotoNextStep(bool lastStepResult, EraseDataStep nextStep)
        {
            if (bCancel)
            {
                return;
            }
            int iResult = lastStepResult ? 0 : -1;
            Console.WriteLine(iResult);
            Loger.WriteLine(string.Format("Eraser: {0}, Result: {1}", currentStep, iResult), LogerLevel.All);
            Console.WriteLine((int)nextStep);
            StartEraserData(nextStep);
        }
        /// <summary>
        /// Lets a caller read the step in flight or set it. The value decides which branch
        /// OnEraseDeletedDataFinished takes, for example Fill or ImportPhotoLibrary after a direct
        /// StartWipe.
        /// </summary>
        public EraseDataStep CurErasePartStep
        {
            get { return currentStep; }
            set { currentStep = value; }
        }
    }
}
