/*
 * Runs one wipe session for a connected device. The constructor stores the backup and
 * photo-library paths on the SmartDevice, wraps it in a SafeIOSDevice and creates a CmdAnalyze for
 * the command path. The full and partial eraser managers are created on first use and share that
 * SafeIOSDevice. The Set...Step methods must run before FullWipe or PartWipe to change the stage
 * those start from. Every wipe entry point starts the command-check thread, whose cancel callback
 * reaches Cancel through CancelCmdEvent. Dispose releases the command checker, both erasers and
 * the device wrapper, in that order.
 */
using System;

namespace GALTENEX.Optimization.IOS
{
    using GALTENEX.Optimization.IOS.COM;
    using ICSharpCode.SharpZipLib.Zip;
    using GALTENEX.Optimization.Tasks;
    public class ControlManger
    {
        private SafeIOSDevice devicemanger;
        private string DevBackupDir;
        private string DevPhotoLibraryDir;
        private string CmdPath;
        private SmartDevice Device;

        private FullEraserManger fullEraser;

        private PartEraserManger partEraser;

        private CmdAnalyze cmdManger;

        private string UUID;

        private string iOSVersion;

        public ControlManger(SmartDevice device, string uuid, string iosversion, string backupdir, string photolibrarydir, string cmd, string cmdpath)
        {
            this.DevBackupDir = backupdir;
            this.DevPhotoLibraryDir = photolibrarydir;
            this.iOSVersion = iosversion;
            this.UUID = uuid;
            this.CmdPath = cmdpath;
            this.Device = device;
            device.BackupDir = backupdir;
            device.PhotoLibraryPath = photolibrarydir;
            // The SmartDevice and the SafeIOSDevice both get the same backup and photo-library
            // directories, so either object resolves the same local paths.
            this.devicemanger = new SafeIOSDevice(device, this.iOSVersion, this.DevBackupDir, this.DevPhotoLibraryDir);

            // cmdManger is still null at this point in the constructor, so a CmdAnalyze is always
            // created here.
            if (this.cmdManger == null)
            {
                this.cmdManger = new CmdAnalyze(this.CmdPath);
            }
        }

        /// <summary>
        /// Sets the full eraser to the SystemSetting stage, so the next FullWipe starts with
        /// WipeCategory.WipeData instead of OpenFindMyiPhone.
        /// </summary>
        public void SetWipeDataBeforeStepKind()
        {
            if (this.fullEraser == null)
            {
                this.fullEraser = new FullEraserManger(this.devicemanger);
            }

            this.fullEraser.CurrentStepKind = WipeFullKind.SystemSetting;
        }

        public void FullWipe()
        {
            // 开始检测命令线程
            this.CreateCheckThread();

            if (this.fullEraser == null)
            {
                this.fullEraser = new FullEraserManger(this.devicemanger);
            }

            

            // Any step kind other than SystemSetting starts the full wipe at the OpenFindMyiPhone
            // category.
            if (this.fullEraser.CurrentStepKind == WipeFullKind.SystemSetting)
            {
                this.fullEraser.DoFullWipe(WipeCategory.WipeData);
            }else
          
            {
                this.fullEraser.DoFullWipe(WipeCategory.OpenFindMyiPhone);
            }
        }

        /// <summary>
        /// Records the erase step that the partial eraser resumes from; PartWipe turns
        /// ImportPhotoLibrary and Fill into later start categories. The step's numeric value is
        /// written to the console.
        /// </summary>
        public void SetPartWipeCurStep(EraseDataStep step)
        {
            if (this.partEraser == null)
            {
                this.partEraser = new PartEraserManger(this.devicemanger, this.cmdManger);
            }

            this.partEraser.CurErasePartStep = step;
            Console.WriteLine((int)step);
        }

        /// <summary>
        /// Runs only the fill stage of a partial wipe: it loads the check command, starts the
        /// cancel watcher, removes both fill directories on the device, then starts the partial
        /// eraser at WipeSomeCategory.WipeData.
        /// </summary>
        public void FillData()
        {
            this.cmdManger.GetCheckCmd();
            // 开始检测命令线程
            this.CreateCheckThread();

            // 部分擦除
            if (this.partEraser == null)
            {
                this.partEraser = new PartEraserManger(this.devicemanger, this.cmdManger);
            }
            // Leftover fill directories from an earlier run are removed before the eraser starts,
            // which frees their space on the device.
            this.devicemanger.BaseDevice.FileSystem.DeleteDirectory("/ws_wipedata", true);
            this.devicemanger.BaseDevice.FileSystem.DeleteDirectory("/ws_wipedatas", true);
            this.partEraser.StartWipe(WipeSomeCategory.WipeData);
        }

        public void PartWipe()
        {
            this.cmdManger.GetCheckCmd();
            // 开始检测命令线程
            this.CreateCheckThread();

            // 部分擦除
            if (this.partEraser == null)
            {
                this.partEraser = new PartEraserManger(this.devicemanger, this.cmdManger);
            }
            // Maps the recorded step to a start category: ImportPhotoLibrary resumes at
            // RebootEfficient and Fill at WipeData. Any other step, including one that was never
            // set, starts from OpenFindMyiPhone.
            WipeSomeCategory nStep = WipeSomeCategory.OpenFindMyiPhone;
            if (this.partEraser.CurErasePartStep == EraseDataStep.ImportPhotoLibrary)
            {
                nStep = WipeSomeCategory.RebootEfficient;
            }
            else if (this.partEraser.CurErasePartStep == EraseDataStep.Fill)
            {
                nStep = WipeSomeCategory.WipeData;
            }
      
            // （一）删可能的填充文件  20150619
            this.devicemanger.BaseDevice.FileSystem.DeleteDirectory("/ws_wipedata", true);
            this.devicemanger.BaseDevice.FileSystem.DeleteDirectory("/ws_wipedatas", true);
            
            this.partEraser.StartWipe(nStep);
        }
        /// <summary>
        /// Starts the CmdAnalyze check with CancelCmdEvent as its callback. The null check creates
        /// a CmdAnalyze only when none exists; the constructor normally makes one.
        /// </summary>
        internal void CreateCheckThread()
        {
            if (this.cmdManger == null)
            {
                this.cmdManger = new CmdAnalyze(this.CmdPath);
            }
            // cmdMger -> 传入取消进程请求的委托
            this.cmdManger.StartCheck(new CancelCmd(this.CancelCmdEvent));
        }

        /// <summary>
        /// 当 CommandAnalyze 的取消命令的监听线程获取到了“取消命令”的时候，就会调用
        /// 这个函数。这个类持有 Checkthread
        /// 而且这个类也有 CancelCmd，形成一个委托的链条，让各级调用 --End
        /// </summary>
        internal void CancelCmdEvent()
        {
            this.Cancel(); 
        }

        public FullEraserManger FullEraserObject
        {
            get
            {
                return this.fullEraser;
            }
        }

        public PartEraserManger PartEraserObject
        {
            get
            {
                return this.partEraser;
            }
        }

        public bool FindmyiPhoneOpen
        {
            get
            {
                return this.devicemanger.BaseDevice.FindMyiPhone;
            }
        }

        /// <summary>
        /// Returns true only when the final lock state equals -35. Without
        /// IsRebootNoPasswordProtect the state is -35 outright. Otherwise LockScreen is read, and a
        /// -35 from it is checked against IsEncry_BeforeBackup: a retcode of -19 or -2 keeps -35,
        /// and any other retcode replaces it. For example, retcode 0 gives a state of 0 and a
        /// result of false.
        /// </summary>
        public bool IsLockScreen()
        {
            int lockState = 0;
            if (this.devicemanger.BaseDevice.IsRebootNoPasswordProtect)
            {
                lockState = this.devicemanger.BaseDevice.LockScreen;
                if (-35 == lockState)
                {
                    int retcode = AppleMobileBackup.IsEncry_BeforeBackup(UUID);
                    if (retcode == -19 ||
                        retcode == -2 )
                    {
                        lockState = -35;
                    }
                    else 
                    {
                        lockState = retcode;
                    }
                }
            }
            else
            {
                lockState = -35;
            }

            if (lockState != -35)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Forwards cancellation only to erasers that have already been created; a wipe that was
        /// never started is left untouched.
        /// </summary>
        public void Cancel()
        {
            if (this.fullEraser != null)
            {
                this.fullEraser.Cancel();
            }
            if (this.partEraser != null)
            {
                this.partEraser.Cancel();
            }
        }

        /// <summary>
        /// The command checker is disposed before the erasers and the device wrapper. Only
        /// devicemanger is set to null afterwards; the eraser fields keep their disposed objects.
        /// </summary>
        public void Dispose()
        {

            // 先检测
            if (this.cmdManger != null)
            {
                this.cmdManger.Dispose();
            }

            // 删除设备
            if (this.fullEraser != null)
            {
                this.fullEraser.Dispose();
            }
            if (this.partEraser != null)
            {
                this.partEraser.Dispose();
            }
            if (this.devicemanger != null)
            {
                this.devicemanger.Dispose();
                this.devicemanger = null;
            }
        }

        public SmartDevice BaseDevice
        {
            get
            {
                return this.Device;
            }
        }

        public SafeIOSDevice iOSDevice
        {
            get
            {
                return this.devicemanger;
            }
        }

    }
}
