using System;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// The device being erased: the SmartDevice with the front end's iOS version, backup and photo
    /// library folders, and the wipe and clean-up managers that work on it.
    /// </summary>
    public class SafeIOSDevice : IDisposable
    {
        private readonly SmartDevice baseDevice;
        private readonly string osVersion;
        private IOSWipeManager wipeManager;
        private IOSClearUpManager clearUpManager;
        private Synchronizer synchronizer;

        public SafeIOSDevice(SmartDevice device, string osVersion, string backupDir, string photoDir)
        {
            this.baseDevice = device;
            this.osVersion = osVersion;
            device.BackupDir = backupDir;
            device.PhotoLibraryPath = photoDir;
        }

        public SmartDevice BaseDevice
        {
            get { return this.baseDevice; }
        }

        /// <summary>The iOS version the front end gave, else the device's.</summary>
        public string OSVersion
        {
            get { return string.IsNullOrEmpty(this.osVersion) ? this.baseDevice.OSVersion.ToString() : this.osVersion; }
        }

        internal IOSWipeManager WipeManager
        {
            get
            {
                if (this.wipeManager == null)
                {
                    this.wipeManager = new IOSWipeManager(this, this.baseDevice);
                }
                return this.wipeManager;
            }
        }

        public IOSClearUpManager ClearUpManager
        {
            get
            {
                if (this.clearUpManager == null)
                {
                    this.synchronizer = new Synchronizer();
                    this.clearUpManager = new IOSClearUpManager(this, this.synchronizer);
                }
                return this.clearUpManager;
            }
        }

        public void Dispose()
        {
            if (this.clearUpManager != null)
            {
                this.clearUpManager.Dispose();
                this.clearUpManager = null;
            }
            if (this.synchronizer != null)
            {
                this.synchronizer.Dispose();
                this.synchronizer = null;
            }
            this.wipeManager = null;
        }
    }
}
