/*
 * Runs wipe jobs on an iOS device in the background. FullWipe and PartWipe build a nested
 * WipeTask, give it the device and the caller's callbacks, start it on the thread pool and return
 * it at once as an ISEAsyncTask. The task walks the selected category flags in a fixed order. It
 * announces each step through the step-changed handler and reports progress and completion per
 * step through one shared SEStepsProgress, then ends with an optional fill-data pass. Cancel sets
 * a flag that skips later steps and interrupts the helper behind the current step. DeEncryBackup
 * is a separate blocking call that clears a backup password.
 */
using System;

using System.Threading;
using System.ComponentModel;

using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization.IOS.COM;
using GALTENEX.Optimization.IOS.Interop;

using System.Diagnostics;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Holds the device handles and the partial-wipe settings that every WipeTask created by
    /// PartWipe receives at creation time.
    /// </summary>
    class IOSWipeManager : IWipeManager
    {
        /// <summary>
        /// Passed to every WipeTask; the tasks reach the device through its BaseDevice and read the
        /// clear-up type from its ClearUpManager.
        /// </summary>
        private SafeIOSDevice device;
        /// <summary>
        /// Only its UDID is read here, by DeEncryBackup.
        /// </summary>
        private SmartDevice smartDev;

        /// <summary>
        /// Starts as None and is replaced by ReportWipeType; its current value is handed to each
        /// task that PartWipe creates afterwards.
        /// </summary>
        private WipeSomeCategory wipesomeCategory;
        private WipeSomeCategory nodataSomeCategory;
        /// <summary>
        /// Stores both handles as given and resets the stored partial-wipe categories to None.
        /// </summary>
        public IOSWipeManager(SafeIOSDevice device, SmartDevice smartDev)
        {
            this.device = device;
            this.smartDev = smartDev;

            wipesomeCategory = WipeSomeCategory.None;
            nodataSomeCategory = WipeSomeCategory.None;
        }

        /// <summary>
        /// Same as the level-taking overload below, with WipeLevel.Medium filled in.
        /// </summary>
        public ISEAsyncTask FullWipe(WipeCategory category, SESyncCompletedHandler callback, WipeStepChangedEventHandler stepChanged, object state)
        {
            return this.FullWipe(WipeLevel.Medium, category, callback, stepChanged, state);
        }

        /// <summary>
        /// Same as the level-taking PartWipe below, with WipeLevel.Medium filled in and isNoData
        /// passed through unchanged.
        /// </summary>
        public ISEAsyncTask PartWipe(WipeSomeCategory somecategory, SESyncCompletedHandler callback, WipeStepChangedEventHandler stepChanged, object state, bool isNoData)
        {
            return this.PartWipe(WipeLevel.Medium, somecategory, callback, stepChanged, state, isNoData);
        }

        public ISEAsyncTask FullWipe(WipeLevel level, WipeCategory category, SESyncCompletedHandler callback, WipeStepChangedEventHandler stepChanged, object state)
        {
            // A WipeAll task gets WipeSomeCategory.None, so only the WipeCategory flags decide
            // which steps run.
            WipeTask task = new WipeTask(this.device, WipeType.WipeAll, level, category, WipeSomeCategory.None, callback, stepChanged, state);
            // Start only queues the work, so this method returns while the wipe is still running;
            // results come back through callback and stepChanged.
            task.Start();

            return task;
        }

        public ISEAsyncTask PartWipe(WipeLevel level, WipeSomeCategory somecategory, SESyncCompletedHandler callback, WipeStepChangedEventHandler stepChanged, object state, bool isNoData)
        {
            // A WipeSome task gets WipeCategory.None, so only the WipeSomeCategory flags decide
            // which steps run.
            WipeTask task = new WipeTask(this.device, WipeType.WipeSome, level, WipeCategory.None, somecategory, callback, stepChanged, state);

            // Both setters must run before Start on the next lines, because the worker thread
            // reads totalClearUpType and bIsNotData as soon as it reaches the matching steps.
            SetSomeCategory(task, somecategory, isNoData);
            task.SetIsExistEraserData(isNoData);
            task.Start();

            return task;
        }

        /// <summary>
        /// Remove Backup password
        /// </summary>
        public bool DeEncryBackup(string backupPassword)
        {
            // The two trailing nulls leave the clear with no callback and no state; the clear uses
            // the UDID of the SmartDevice, not of the SafeIOSDevice.
            ISEAsyncTask2 task = AppleMobileBackup.ClearPassword(smartDev.UDID, backupPassword, null, null);
            ((ISEAsyncTask)task).WaitDone();
            // Any nonzero error code from the clear is reported as false.
            return task.ErrorCode == 0;
        }

        public void ReportWipeType(WipeSomeCategory totalCategory)
        {
            // Affects only tasks created by later PartWipe calls; a task that is already running
            // keeps the values it was given.
            wipesomeCategory = totalCategory;
        }

        /// <summary>
        /// Set someCategory
        /// </summary>
        private void SetSomeCategory(WipeTask task, WipeSomeCategory somecategory, bool isNoData)
        {
            // The device's TotalType is read here, when PartWipe creates the task, so later
            // changes to the clear-up manager don't reach a task that has already started.
            task.SetAllSomeCategory(wipesomeCategory, device.ClearUpManager.TotalType, nodataSomeCategory);

        }

        /// <summary>
        /// One background wipe job. Fields that point at the running helpers (wipe, reset, iBackup,
        /// app) exist so Cancel, called from another thread, can stop the step that curStep names.
        /// </summary>
        private class WipeTask : SEAsyncExecuteNewTask
        {
            private SafeIOSDevice iOSDevice;
            private WipeCategory category;
            private WipeSomeCategory somecategory;
            private WipeType wipetype;
            private WipeStepChangedEventHandler stepChanged;

            /// <summary>
            /// Number of counted steps from GetSteps; it sets TotalTasks and sizes the
            /// SEStepsProgress in OnExecute.
            /// </summary>
            private int progress_steps;
            /// <summary>
            /// Set by Cancel and tested before each step, so a cancel lets the current step finish
            /// or abort and skips every later step guarded by it.
            /// </summary>
            private Boolean bCancel;
            /// <summary>
            /// Created only in FillData; Cancel stops it only while curStep is WipeData.
            /// </summary>
            private WipeData wipe;

            /// <summary>
            /// Folder holding this device's backup (BackupDir plus UDID); WipeRestore restores the
            /// device from it.
            /// </summary>
            private string Backuppath;
            private WipeDelData wipeDelData;
            /// <summary>
            /// Created only in the Setting step of WipeAll; Cancel stops it only while curStep is
            /// Setting.
            /// </summary>
            private ResetSettingData reset;
            private WipeStep oldStep;
            private WipeStep curStep;
            /// <summary>
            /// Filled by the out parameter of AppleMobileBackup.Restore so Cancel can kill the
            /// running backup process.
            /// </summary>
            private ITunesBackup iBackup;
            /// <summary>
            /// Clear-up flags from the device's ClearUpManager; the Notes step reads the Note flag
            /// from it.
            /// </summary>
            private ClearUpType totalClearUpType;
            private AppManger app;
            /// <summary>
            /// Null until WipeRestore runs; the restore progress callbacks report nothing while it
            /// is null.
            /// </summary>
            private ISEProgress restoreProgress;
            /// <summary>
            /// When true, each data-erase step in WipeSome reports Success even if the erase itself
            /// returned false.
            /// </summary>
            private bool bIsNotData;
            public WipeTask(
                SafeIOSDevice iOSDevice,
                WipeType type,
                WipeLevel level,
                WipeCategory category,
                WipeSomeCategory somecategory,
                SESyncCompletedHandler callback,
                WipeStepChangedEventHandler stepChanged,
                object state)
                : base(false, state, callback)
            {
                // category and somecategory must be assigned before GetSteps runs below, because
                // GetSteps counts their flags.
                this.wipetype = type;
                this.somecategory = somecategory;
                this.iOSDevice = iOSDevice;
                this.category = category;
                this.stepChanged = stepChanged;

                wipe = null;
                reset = null;

                this.progress_steps = GetSteps();

                // Tells the base task how many steps to expect; Cancel later sets this back to 0.
                this.TotalTasks = this.progress_steps;


                Backuppath = System.IO.Path.Combine(iOSDevice.BaseDevice.BackupDir, iOSDevice.BaseDevice.UDID);

                // A first instance only; each data step in WipeSome replaces it with a fresh
                // WipeDelData.
                wipeDelData = new WipeDelData(iOSDevice.BaseDevice);

                oldStep = WipeStep.None;
                curStep = WipeStep.None;
                totalClearUpType = ClearUpType.None;

                restoreProgress = null;

            }

            public void SetIsExistEraserData(bool bNotData)
            {
                // Set by PartWipe before Start; read by every data-erase step in WipeSome.
                bIsNotData = bNotData;
            }
            public void SetAllSomeCategory(WipeSomeCategory someCategory, ClearUpType totalType, WipeSomeCategory nodata)
            {
                // Of the three arguments only totalType is kept.
                totalClearUpType = totalType;
            }
            /// <summary>
            /// Runs on the caller's thread while OnExecute works on a pool thread. Each helper is
            /// stopped only if it exists and is the one the current step uses, so a helper left
            /// over from an earlier step is not touched.
            /// </summary>
            public override void Cancel()
            {
                this.TotalTasks = 0;
                this.bCancel = true;

                if (wipe != null && curStep == WipeStep.WipeData)
                {
                    wipe.SetStopWipeData();
                }
                if (reset != null && curStep == WipeStep.Setting)
                {
                    reset.SetStopReset();
                }
                if (iBackup != null && curStep == WipeStep.RestoreiDevice)
                {
                    // The backup process is killed and the reference cleared, so a second Cancel
                    // during the same step does not try to kill it again.
                    iTunesBackupHelper.KillAppleMobileBackup(iBackup);
                    iBackup = null;
                }
                if (app != null && curStep == WipeStep.App)
                {
                    app.SetCancle();
                }
            }

            /// <summary>
            /// Counts one step for each selected flag among App, Media, Photo, Setting and WipeData
            /// in category, and Contacts through WipeData in somecategory. For example, App plus
            /// Media plus WipeData gives 3. BackupEncry, OpenFindMyiPhone and RebootEfficient add
            /// nothing, so a job made only of them counts 0, which OnExecute raises to 1.
            /// </summary>
            protected int GetSteps()
            {
                int steps = 0;
                if ((this.category & WipeCategory.App) == WipeCategory.App)
                {
                    steps++;
                }
                if ((this.category & WipeCategory.Media) == WipeCategory.Media)
                {
                    steps++;
                }
                if ((this.category & WipeCategory.Photo) == WipeCategory.Photo)
                {
                    steps++;
                }
                if ((this.category & WipeCategory.Setting) == WipeCategory.Setting)
                {
                    steps++;
                }
                if ((this.category & WipeCategory.WipeData) == WipeCategory.WipeData)
                {
                    steps++;
                }

                if ((this.somecategory & WipeSomeCategory.Contacts) == WipeSomeCategory.Contacts)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.Messages) == WipeSomeCategory.Messages)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.CallHistory) == WipeSomeCategory.CallHistory)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.CalendarAndReminder) == WipeSomeCategory.CalendarAndReminder)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.Notes) == WipeSomeCategory.Notes)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.VoiceMemo) == WipeSomeCategory.VoiceMemo)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.SafariBookmark) == WipeSomeCategory.SafariBookmark)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.SafariHistory) == WipeSomeCategory.SafariHistory)
                {
                    steps++;
                }
                if ((this.somecategory & WipeSomeCategory.Photo) == WipeSomeCategory.Photo)
                {
                    steps++;
                }
                if ((somecategory & WipeSomeCategory.App) == WipeSomeCategory.App)
                {
                    steps++;
                }
                if ((somecategory & WipeSomeCategory.RestoreiDevice) == WipeSomeCategory.RestoreiDevice)
                {
                    steps++;
                }
                if ((somecategory & WipeSomeCategory.WipeData) == WipeSomeCategory.WipeData)
                {
                    steps++;
                }

                return steps;
            }

            public void Start()
            {
                // Reports 0 percent on the caller's thread before the work is queued, so listeners
                // see the task begin even before a pool thread picks it up.
                this.OnProgress(0);
                // The wipe itself runs on a thread-pool thread; Start returns right away.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.OnWork));
            }

            protected void OnWork(object state)
            {
                // Hands the pool thread over to the base class's Execute.
                this.Execute();
            }

            private void WaitCompleteBackup()
            {
            }

            /// <summary>
            /// Called by AppleMobileBackup.Restore with its raw percentage. The value is squeezed
            /// so the step bar never goes backwards and stays below 80. Values under 60 pass
            /// through. From 60 up it is scaled as 60 + (n - 60) / 2 with integer division: 90
            /// becomes 75, 99 becomes 79, and 100 becomes 80, which is not reported. Once the bar
            /// is at 80 or more, the current value is only repeated.
            /// </summary>
            public int RestoreProgressChanged(int nProgress)
            {
                if (restoreProgress != null)
                {
                    Loger.WriteLine("Resotre progress is :" + nProgress.ToString(), LogerLevel.All);
                    // Values at or below what the bar already shows are dropped, so the bar never
                    // moves backwards.
                    if (nProgress > restoreProgress.ProgressPercentage)
                    {
                        // Re-reports the value already shown rather than a higher one.
                        if (restoreProgress.ProgressPercentage >= 80)
                        {
                            restoreProgress.OnProgress(restoreProgress.ProgressPercentage);
                        }
                        else if (nProgress >= 60)		// (60, 100]
                        {
                            int overSixty = (nProgress - 60) / 2;
                            int scaledProgress = 60 + overSixty;
                            // The scaled value must stay under 80 and still move the bar forward;
                            // for example, raw 62 and 63 both scale to 61, and the second is
                            // dropped.
                            if (scaledProgress < 80 && scaledProgress > restoreProgress.ProgressPercentage)
                            {
                                restoreProgress.OnProgress(scaledProgress);
                            }
                        }
                        else
                        {
                            restoreProgress.OnProgress(nProgress);			// [0, 60)
                        }
                    }
                }
                // The restore sees 0 whatever happened here.
                return 0;
            }
            /// <summary>
            /// Same mapping as RestoreProgressChanged, driven by a ProgressChangedEventArgs. It
            /// returns early only on a lower value. When the bar is at 80 or more it re-reports the
            /// bar's value and then still runs the scaling below, where the under-80 test keeps the
            /// bar from moving.
            /// </summary>
            private void task_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                if (restoreProgress != null)
                {
                    //保证step进度条的进度不会倒退。
                    if (e.ProgressPercentage < restoreProgress.ProgressPercentage)
                    {
                        return;
                    }
                    if (restoreProgress.ProgressPercentage >= 80)
                    {
                        restoreProgress.OnProgress(restoreProgress.ProgressPercentage);
                    }

                    if (e.ProgressPercentage >= 60)		// (60, 100]
                    {
                        int overSixty = (e.ProgressPercentage - 60) / 2;
                        int scaledProgress = 60 + overSixty;
                        if (scaledProgress < 80 && scaledProgress > restoreProgress.ProgressPercentage)
                        {
                            restoreProgress.OnProgress(scaledProgress);
                        }
                    }
                    else
                    {
                        restoreProgress.OnProgress(e.ProgressPercentage);			// [0, 60)
                    }
                }
            }

            /// <summary>
            /// Prepares the backup database files, then restores the device from Backuppath with
            /// the given password. The restore's code goes into progress.ErrorCode. The method
            /// returns true only for code 0 and returns false if anything throws.
            /// </summary>
            private bool WipeRestore(WipeType type, string Password, ISEProgress progress)
            {

                bool ret = true;


                try
                {
                    // Must be set before the restore starts, since RestoreProgressChanged reports
                    // nothing while this is null.
                    restoreProgress = progress;

                    Loger.WriteLine("Start Create Resotre files", LogerLevel.Error);
                    // The database is reset for the given wipe type and then closed before
                    // AppleMobileBackup.Restore reads the backup folder.
                    BackupFilesManger.ResetResotreMbdb(type, iOSDevice.BaseDevice.BackupDir, iOSDevice.BaseDevice.UDID);
                    BackupFilesManger.CloseMbdb(iOSDevice.BaseDevice.BackupDir, iOSDevice.BaseDevice.UDID);

                    int code = 0;
                    Loger.WriteLine("Start Resotre", LogerLevel.Error);

                    // Blocks until the restore ends. iBackup is filled through the out parameter
                    // so Cancel can kill the backup process meanwhile.
                    code = AppleMobileBackup.Restore(iOSDevice.BaseDevice.UDID, Backuppath, Password, new BackupAndResotreProgressCall(this.RestoreProgressChanged), out iBackup);
                    // Only -37, -3 and -36 get their own log text; every nonzero code, these
                    // included, ends as a failure below.
                    if (-37 == code)
                    {
                        Loger.WriteLine("The iPhone's set \"Find my iPhone\" open, Restore failed!", LogerLevel.Error);
                    }
                    else if (-3 == code)
                    {
                        Loger.WriteLine("Restore failed, the soft is not register", LogerLevel.Error);
                    }
                    else if (-36 == code)
                    {
                        Loger.WriteLine("Restore failed, the iDevice AvailableDisk is not enough" + code.ToString(), LogerLevel.Error);
                    }
                    else if (0 != code)
                    {
                        Loger.WriteLine("Restore failed, the error code is: " + code.ToString(), LogerLevel.Error);
                    }
                    else
                    {
                        Loger.WriteLine("Restore return code is: " + code.ToString(), LogerLevel.Error);
                    }

                    // progress carries the raw code to listeners; it is not set when an exception
                    // is caught.
                    progress.ErrorCode = code;
                    if (code == 0)
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                }
                catch (Exception exc)
                {
                    // An exception ends as false without setting progress.ErrorCode.
                    Loger.WriteLine("WipeManger Resotre failed: " + exc.Message, LogerLevel.Error);
                    ret = false;

                }

                return ret;
            }

            /// <summary>
            /// Runs each selected partial category in a fixed order: the Find My iPhone check, the
            /// data erases, restore, then RebootEfficient. result is overwritten by each step that
            /// runs, so the value returned is that of the last step executed. Apart from the first
            /// check, each guard tests only bCancel, not result, so a failed step does not stop the
            /// ones after it.
            /// </summary>
            private bool WipeSome(ISEProgress progress)
            {
                bool result = true;

                // result is always true at this point, so only the flag and bCancel decide whether
                // the check runs.
                if (((this.somecategory & WipeSomeCategory.OpenFindMyiPhone) == WipeSomeCategory.OpenFindMyiPhone) & result & !this.bCancel)
                {
                    Loger.WriteLine("<SE_TIME> Find my iPhone start Time: " + DateTime.Now.ToString(), LogerLevel.Error);

                    this.SetWipeStep(WipeStep.OpenFindMyiPhone);
                    bool bFind = false;
                    // The FindMyiPhone property is read from the device; cancelling while it is
                    // read means neither outcome is reported.
                    bFind = iOSDevice.BaseDevice.FindMyiPhone;

                    if (!this.bCancel)
                    {
                        if (bFind)
                        {
                            // This check completes the task itself through SyncResult and
                            // FireComplete on this, not a single step of progress, and it does so
                            // in both outcomes.
                            this.SyncResult = SESyncResult.Failed;
                            this.FireComplete();

                            result = false;
                            Loger.WriteLine("<SE_TIME>/Find my iPhone/ is open , End Time: " + DateTime.Now.ToString(), LogerLevel.Error);
                        }
                        else
                        {
                            Loger.WriteLine("<SE_TIME>/Find my iPhone/ is not open, End Time: " + DateTime.Now.ToString(), LogerLevel.Error);
                            Loger.WriteLine("<SE_TIME> Start Wait for complete  Backup  Time: " + DateTime.Now.ToString(), LogerLevel.Error);
                            this.WaitCompleteBackup();
                            Loger.WriteLine("<SE_TIME> End Wait for complete  Backup  Time: " + DateTime.Now.ToString(), LogerLevel.Error);
                            this.SyncResult = SESyncResult.Success;
                            this.FireComplete();

                            result = true;
                        }
                    }
                }
                // Every data-erase step below has the same shape: announce the step, build a fresh
                // WipeDelData, erase one RecoverDataType through the shared progress, set the
                // step's SyncResult, then FireComplete closes the step on the SEStepsProgress.
                if (((this.somecategory & WipeSomeCategory.Contacts) == WipeSomeCategory.Contacts) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.Contacts);
                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    // The false argument asks for no clear, unlike the Notes step; the trailing
                    // null is passed as given.
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_Contact, progress, false, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.Contacts  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.Contacts  failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    // When the caller said there is no data to erase, a failed erase still counts
                    // as Success; the log line above records the flag for that case.
                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.Messages) == WipeSomeCategory.Messages) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.Messages);
                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_Message, progress, false, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.Messages  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.Messages  Failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.CallHistory) == WipeSomeCategory.CallHistory) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.CallHistory);
                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_CallHistory, progress, false, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.CallHistory  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.CallHistory  Failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.CalendarAndReminder) == WipeSomeCategory.CalendarAndReminder) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.CalendarAndReminder);
                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_CalendarReminder, progress, false, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.CalendarAndReminder  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.CalendarAndReminder  Failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.Notes) == WipeSomeCategory.Notes) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.Notes);
                    bool bClear = false;

                    // Notes is the one data step whose third erase argument can be true, and only
                    // when the device's clear-up type includes ClearUpType.Note.
                    if ((totalClearUpType & ClearUpType.Note) == ClearUpType.Note)
                    {
                        bClear = true;
                        }

                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_Notes, progress, bClear, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.Notes  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.Notes  Failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.VoiceMemo) == WipeSomeCategory.VoiceMemo) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.VoiceMemo);
                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_VoiceMemo, progress, false, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.VoiceMemo  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.VoiceMemo  Failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.SafariBookmark) == WipeSomeCategory.SafariBookmark) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.SafariBookmark);
                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_SafariBookmark, progress, false, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.SafariBookmark  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.SafariBookmark  Failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.SafariHistory) == WipeSomeCategory.SafariHistory) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.SafariHistory);
                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_SafariHistory, progress, false, null);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("WipeSomeCategory.SafariHistory  Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("WipeSomeCategory.SafariHistory  Failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                if (((this.somecategory & WipeSomeCategory.Photo) == WipeSomeCategory.Photo) && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.EraserPhoto);

                    wipeDelData = new WipeDelData(iOSDevice.BaseDevice);
                    result = wipeDelData.StartEraserDelData(RecoverDataType.SE_Photos, progress, false, null);
                    if (result)
                    {
                        Loger.WriteLine("WipeSomeCategory.Photo  success", LogerLevel.Error);
                        progress.SyncResult = SESyncResult.Success;
                    }
                    else
                    {
                        Loger.WriteLine("WipeSomeCategory.Photo  failed, the db data is empty: " + bIsNotData.ToString(), LogerLevel.Error);
                        progress.SyncResult = SESyncResult.Failed;
                    }

                    if (bIsNotData)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    progress.FireComplete();
                }
                // The start and end times are logged even when the task was cancelled, because
                // bCancel is tested only inside this block.
                if (((this.somecategory & WipeSomeCategory.RestoreiDevice) == WipeSomeCategory.RestoreiDevice))
                {
                    Loger.WriteLine("<SE_TIME> Restore start Time: " + DateTime.Now.ToString(), LogerLevel.Error);
                    if (!this.bCancel)
                    {
                        System.Diagnostics.Trace.WriteLine("<SE_WipeManager> WipeSomeCategory.RestoreiDevice");

                        this.SetWipeStep(WipeStep.RestoreiDevice);
                        // Restores with an empty password and passes the task's own wipe type,
                        // which is WipeSome on this path.
                        result = WipeRestore(wipetype, string.Empty, progress);

                        if (result)
                        {
                            progress.SyncResult = SESyncResult.Success;
                            Loger.WriteLine("WipeSomeCategory.RestoreiDevice  Success", LogerLevel.Error);
                        }
                        else
                        {
                            progress.SyncResult = SESyncResult.Failed;
                            Loger.WriteLine("WipeSomeCategory.RestoreiDevice  Failed", LogerLevel.Error);
                        }

                        progress.FireComplete();
                    }
                    Loger.WriteLine("<SE_TIME> Restore End Time: " + DateTime.Now.ToString(), LogerLevel.Error);
                }
                // Not counted by GetSteps, yet it still sets a step and fires the step's
                // completion on the shared progress.
                if (((this.somecategory & WipeSomeCategory.RebootEfficient) == WipeSomeCategory.RebootEfficient) && !this.bCancel)
                {
                    Trace.WriteLine("<SE_WipeManager> WipeSomeCategory.RebootEfficient");
                    Loger.WriteLine("Start RebootEfficient", LogerLevel.Error);
                    this.SetWipeStep(WipeStep.RebootEfficient);
                    result = true;

                    ScanDeletePhoto clear = new ScanDeletePhoto(iOSDevice.BaseDevice);
                    // The photo library is restored only when clearing deleted photos succeeded;
                    // otherwise result stays false and the restore is skipped.
                    result = clear.StartClearDeletePhoto(true);
                    if (result)
                    {
                        result = AppleMobileBackup.RestorePhotoLibrary(this.iOSDevice.BaseDevice, this.iOSDevice.BaseDevice.PhotoLibraryPath, null, progress);
                    }
                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("RebootEfficient Success", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;

                        // When the failing call left no error text, the photo library path is used
                        // instead; it is stored on both the step progress and the task's
                        // errorText.
                        if (string.IsNullOrEmpty(progress.ErrorText))
                        {
                            this.errorText = progress.ErrorText = iOSDevice.BaseDevice.PhotoLibraryPath;
                        }

                        Loger.WriteLine("PhotoLibrary copy failed!", LogerLevel.Error);
                        Loger.WriteLine("PhotoLibrary path: " + progress.ErrorText, LogerLevel.Error);
                    }

                    progress.FireComplete();
                }

                // Reflects only the last step that ran, so an earlier failure can be hidden by a
                // later success.
                return result;
            }

            /// <summary>
            /// Runs the full-wipe categories in order: the backup encryption check, Find My iPhone,
            /// apps, media, photos, then settings. Unlike WipeSome, every guard also requires
            /// result, so the first failed step stops all later ones. App, media and photo failures
            /// set error codes -100, -101 and -102 on the step progress.
            /// </summary>
            private bool WipeAll(ISEProgress progress)
            {

                bool result = true;

                // Here a failure makes the task itself complete through SyncResult, ErrorCode and
                // FireComplete on this, with code as the task's ErrorCode.
                if (((this.category & WipeCategory.BackupEncry) == WipeCategory.BackupEncry) && result && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.Backup);
                    int code = 0;
                    // Without IsRebootNoPasswordProtect the code is -35 straight away. With it,
                    // LockScreen decides, and only its value -35 triggers a second check.
                    if (iOSDevice.BaseDevice.IsRebootNoPasswordProtect)
                    {
                        code = iOSDevice.BaseDevice.LockScreen;

                        if (code == -35)
                        {
                            // Outcomes of the second check: -19 and -2 are reported as -35; -35
                            // and -31 are kept; any other value is turned into 0 just below. For
                            // example, LockScreen -35 and a check result of 7 end as 0, while a
                            // check result of -31 stays -31.
                            int value = AppleMobileBackup.IsEncry_BeforeBackup(iOSDevice.BaseDevice.UDID);
                            if (value == -19 || value == -2)
                            {
                                code = -35;
                            }
                            else
                            {
                                code = value;
                            }
                            if (code != -35 && code != -31)
                            {
                                code = 0;
                            }
                        }
                    }
                    else
                    {
                        code = -35;
                    }

                    // Even after the lock checks pass, an encrypted backup turns the outcome into
                    // -31.
                    if (code == 0 && iOSDevice.BaseDevice.IsBackupEncrypt)
                    {
                        code = -31;
                    }

                    // If Cancel arrived during the checks, neither completion is fired, and result
                    // stays true while the bCancel guards skip the later steps.
                    if (!this.bCancel)
                    {
                        if (0 != code)
                        {
                            this.SyncResult = SESyncResult.Failed;
                            this.ErrorCode = code;
                            this.FireComplete();

                            result = false;
                        }
                        else
                        {
                            this.SyncResult = SESyncResult.Success;
                            this.FireComplete();

                            result = true;
                        }
                    }
                }
                // Completes the task itself in both outcomes, like the check above, and a positive
                // Find My iPhone result stops the later steps through result.
                if (((this.category & WipeCategory.OpenFindMyiPhone) == WipeCategory.OpenFindMyiPhone) & result && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.OpenFindMyiPhone);
                    bool bFind = iOSDevice.BaseDevice.FindMyiPhone;

                    if (!this.bCancel)
                    {
                        if (bFind)
                        {
                            this.SyncResult = SESyncResult.Failed;
                            this.FireComplete();

                            result = false;
                        }
                        else
                        {
                            this.SyncResult = SESyncResult.Success;
                            this.FireComplete();

                            result = true;
                        }
                    }
                }
                if (((this.category & WipeCategory.App) == WipeCategory.App) & result && !this.bCancel)
                {

                    this.SetWipeStep(WipeStep.App);
                    // Stored in the field before it is used, so Cancel can call SetCancle on it
                    // while curStep is App.
                    app = new AppManger(iOSDevice.BaseDevice);

                    // The app list is fetched before DelAllApps, which deletes the apps found and
                    // reports through progress.
                    app.GetAppList(false);
                    result = app.DelAllApps(progress);
                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        // -100 marks a failed app deletion on the step progress.
                        progress.ErrorCode = -100;
                    }
                    progress.FireComplete();
                }
                if (((this.category & WipeCategory.Media) == WipeCategory.Media) & result && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.Media);
                    WipeMedia media = new WipeMedia(iOSDevice.BaseDevice);
                    result = media.DelAllMedia(progress);

                    if (result == false)
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        // -101 marks a failed media deletion.
                        progress.ErrorCode = -101;
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }

                    // The step bar is pushed to 100 whether the deletion worked or not, so the
                    // next step starts from a finished bar.
                    progress.OnProgress(100);
                    progress.FireComplete();
                }
                if (((this.category & WipeCategory.Photo) == WipeCategory.Photo) & result && !this.bCancel)
                {
                    this.SetWipeStep(WipeStep.Photo);
                    WipePhoto photo = new WipePhoto(iOSDevice.BaseDevice);
                    result = photo.DelAllPhoto(progress);

                    if (result)
                    {
                        progress.SyncResult = SESyncResult.Success;
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        // -102 marks a failed photo deletion.
                        progress.ErrorCode = -102;
                    }

                    progress.OnProgress(100);
                    progress.FireComplete();
                }
                if (((this.category & WipeCategory.Setting) == WipeCategory.Setting) & result && !this.bCancel)
                {
                    
                    this.SetWipeStep(WipeStep.Setting);
                    // Stored in the field before the reset starts, so Cancel can stop it while
                    // curStep is Setting.
                    reset = new ResetSettingData(iOSDevice.BaseDevice);
                    result = reset.ResetiPhoneData(progress);
                    
                    if (result == true)
                    {
                        progress.SyncResult = SESyncResult.Success;
                        Loger.WriteLine("ResetiPhoneData  success", LogerLevel.Error);
                    }
                    else if (bCancel)
                    {
                        // A false result counts as Cancelled rather than Failed when bCancel was
                        // set during the reset.
                        progress.SyncResult = SESyncResult.Cancelled;
                        Loger.WriteLine("ResetiPhoneData  Cancelled", LogerLevel.Error);
                    }
                    else
                    {
                        progress.SyncResult = SESyncResult.Failed;
                        Loger.WriteLine("ResetiPhoneData  failed", LogerLevel.Error);
                    }

                    progress.OnProgress(100);
                    progress.FireComplete();
                    Loger.WriteLine("ResetiPhoneData  FireComplete", LogerLevel.Error);
                }

                return result;
            }

            /// <summary>
            /// The last phase of every job: fills the device through WipeData. A partial wipe with
            /// WipeData runs it even after failed steps; a full wipe runs it only when bRet is
            /// true. It returns the fill's result, or bRet unchanged when the fill does not run.
            /// </summary>
            private bool FillData(bool bRet, SEStepsProgress progress)
            {
                // & between two bools evaluates both sides, with the same result as &&.
                if ((this.somecategory & WipeSomeCategory.WipeData) == WipeSomeCategory.WipeData || ((this.category & WipeCategory.WipeData) == WipeCategory.WipeData & bRet))
                {
                    if (!this.bCancel)
                    {
                        // Only the full-wipe path first deletes all photos, with no progress
                        // object, and then tries to remove the device's backup folder.
                        if ((this.category & WipeCategory.WipeData) == WipeCategory.WipeData)
                        {
                            WipePhoto photo = new WipePhoto(iOSDevice.BaseDevice);
                            photo.DelAllPhoto(null);

                            //------------------ apple's bug on file file deletion -------------------
                            try
                            {
                                // Directory.Delete without the recursive flag removes only an
                                // empty folder; any exception it throws is swallowed so the fill
                                // still runs.
                                string path = System.IO.Path.Combine(iOSDevice.BaseDevice.BackupDir, iOSDevice.BaseDevice.UDID);
                                if (System.IO.Directory.Exists(path))
                                    System.IO.Directory.Delete(path);
                            }
                            catch
                            {
                            }
                        }

                        Loger.WriteLine("Start FillData", LogerLevel.Error);
                        this.SetWipeStep(WipeStep.WipeData);

                        // Stored in the field before the fill starts, so Cancel can call
                        // SetStopWipeData while curStep is WipeData.
                        wipe = new WipeData(iOSDevice.BaseDevice);
                        // The fill always uses WipeLevel.Medium and the task's own wipe type.
                        bRet = wipe.StartWipeData(WipeLevel.Medium, progress, wipetype);
                        Loger.WriteLine("Fill Data complete", LogerLevel.Error);
Console.WriteLine(2013);
                        // The fill step is closed at 100 percent even if it returned false.
                        progress.OnProgress(100);
                        progress.FireComplete();
                    }

                    // Tested after the fill as well, so a cancel that arrives during the fill, or
                    // one that skipped it, also completes the task as Cancelled.
                    if (bCancel)
                    {
                        this.SyncResult = SESyncResult.Cancelled;
                        this.FireComplete();
                    }
                }
                return bRet;
            }

            /// <summary>
            /// Announces a step change and records the current step. curStep always changes,
            /// because Cancel depends on it to pick the helper to stop.
            /// </summary>
            private void SetWipeStep(WipeStep cstep)
            {
                if (stepChanged != null)
                {
                    WipeStepChangedEventArgs e = new WipeStepChangedEventArgs(oldStep, cstep);
                    stepChanged(this, e);

                    // oldStep moves forward only when a handler is attached, so the previous step
                    // in each event is the last one announced to that handler.
                    oldStep = cstep;
                }

                curStep = cstep;
            }
            /// <summary>
            /// Entry point of the work on the pool thread. It runs WipeAll or WipeSome depending on
            /// the wipe type, then always runs FillData with that result; the value FillData
            /// returns is not used here.
            /// </summary>
            protected override void OnExecute()
            {
                bool result = true;
                if (progress_steps == 0)
                {
                    // Keeps the progress tracker at one or more steps, for example when only
                    // uncounted flags such as BackupEncry or OpenFindMyiPhone were chosen.
                    progress_steps = 1;
                }

                SEStepsProgress progress = new SEStepsProgress(this, progress_steps);
                // Resets the previous step so the first step event reports None as the old step.
                oldStep = WipeStep.None;

                // A full wipe whose category is exactly WipeData skips the other steps; result
                // stays true, so FillData then goes straight to the fill.
                if (this.wipetype == WipeType.WipeAll && category != WipeCategory.WipeData)
                {
                    result = WipeAll(progress);
                }

                // Likewise, a partial wipe whose category is exactly WipeData goes straight to the
                // fill. Each job takes at most one of these two branches, since the wipe type
                // matches only one of them.
                if (this.wipetype == WipeType.WipeSome && somecategory != WipeSomeCategory.WipeData)
                {
                    result = WipeSome(progress);
                }

                //fill manipulated data.
                FillData(result, progress);
            }
        }
    }
}
