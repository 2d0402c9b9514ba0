using System;
using GALTENEX.Serialization;
using GALTENEX.Optimization.IOS.Interop;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// A connected iOS device, over the MobileDevice handle of a notification: its values (read from
    /// the device on each query where they can change), sessions, services and file system.
    /// </summary>
    public class SmartDevice
    {
        private const string DiagnosticsRelayService = "com.apple.mobile.diagnostics_relay";
        private const string JailbreakFileService = "com.apple.afc2";

        private readonly object sessionLock = new object();
        private IntPtr handle;
        private int sessions;
        private string udid;
        private Version osVersion;
        private string deviceClass;
        private FileSystemManger fileSystem;

        public SmartDevice(IntPtr handle)
        {
            this.Reload(handle);
        }

        public IntPtr Handle
        {
            get { return this.handle; }
        }

        public IntPtr deviceHandle
        {
            get { return this.handle; }
        }

        /// <summary>
        /// Takes the handle and connects to the device again (after a reboot or a reconnection);
        /// false while the device cannot be reached.
        /// </summary>
        public bool Reload(IntPtr deviceHandle)
        {
            lock (this.sessionLock)
            {
                this.handle = deviceHandle;
                this.sessions = 0;
                if (this.fileSystem != null)
                {
                    this.fileSystem.Dispose();
                    this.fileSystem = null;
                }
                if (deviceHandle == IntPtr.Zero || AppleMobileDeviceAPI.AMDeviceConnect(deviceHandle) != 0)
                {
                    return false;
                }
                string id = AppleMobileDeviceAPI.AMDeviceCopyDeviceUUID(deviceHandle);
                if (!string.IsNullOrEmpty(id))
                {
                    this.udid = id;
                }
                this.osVersion = null;
                this.deviceClass = null;
                return true;
            }
        }

        /// <summary>Connects, checks the pairing and starts a lockdown session; sessions nest.</summary>
        public bool StartSession()
        {
            lock (this.sessionLock)
            {
                if (this.sessions > 0)
                {
                    this.sessions++;
                    return true;
                }
                bool connected = AppleMobileDeviceAPI.AMDeviceConnect(this.handle) == 0;
                if (!connected ||
                    AppleMobileDeviceAPI.AMDeviceValidatePairing(this.handle) != 0 ||
                    AppleMobileDeviceAPI.AMDeviceStartSession(this.handle) != 0)
                {
                    if (connected)
                    {
                        AppleMobileDeviceAPI.AMDeviceDisconnect(this.handle);
                    }
                    Loger.WriteLine("SmartDevice StartSession failed", LogerLevel.Error);
                    return false;
                }
                this.sessions = 1;
                return true;
            }
        }

        public void StopSession()
        {
            lock (this.sessionLock)
            {
                if (this.sessions > 0 && --this.sessions == 0)
                {
                    AppleMobileDeviceAPI.AMDeviceStopSession(this.handle);
                    AppleMobileDeviceAPI.AMDeviceDisconnect(this.handle);
                }
            }
        }

        public string UDID
        {
            get { return this.udid; }
        }

        /// <summary>The name of the device's backup folder: its UDID.</summary>
        public string UUID
        {
            get { return this.udid; }
        }

        public Version OSVersion
        {
            get
            {
                Version version;
                if (this.osVersion == null && Version.TryParse(this.GetValue(null, "ProductVersion") as string, out version))
                {
                    this.osVersion = version;
                }
                return this.osVersion ?? new Version(0, 0);
            }
        }

        public string BackupDir { get; set; }

        public string PhotoLibraryPath { get; set; }

        /// <summary>Whether the photo library has been exported to PhotoLibraryPath.</summary>
        public bool PhotoLibaryExport { get; set; }

        /// <summary>iPhone, iPad or iPod.</summary>
        public string DeviceClass
        {
            get
            {
                if (this.deviceClass == null)
                {
                    this.deviceClass = this.GetValue(null, "DeviceClass") as string;
                }
                return this.deviceClass ?? string.Empty;
            }
        }

        /// <summary>The user-visible name; setting it renames the device.</summary>
        public string DeviceName
        {
            get { return this.GetValue(null, "DeviceName") as string; }
            set { this.SetValue(null, "DeviceName", value); }
        }

        public bool FindMyiPhone
        {
            get { return this.GetValue(null, "FindMyiPhone") as bool? ?? false; }
        }

        /// <summary>-35 while a passcode locks the screen, otherwise 0.</summary>
        public int LockScreen
        {
            get { return this.GetValue(null, "PasswordProtected") as bool? ?? false ? -35 : 0; }
        }

        /// <summary>
        /// Whether lockdown answers (it does not after a reboot until the passcode is entered);
        /// false means locked.
        /// </summary>
        public bool IsRebootNoPasswordProtect
        {
            get
            {
                bool ok = this.StartSession();
                if (ok)
                {
                    this.StopSession();
                }
                return ok;
            }
        }

        /// <summary>Whether the device encrypts its backups.</summary>
        public bool IsBackupEncrypt
        {
            get { return this.GetValue(null, "BackupEncrypted") as bool? ?? false; }
        }

        /// <summary>Free bytes of the data partition (lockdown), -1 when the device does not answer.</summary>
        public long AvailableDisk
        {
            get
            {
                object value = this.GetValue("com.apple.disk_usage", "AmountDataAvailable");
                return value is long ? (long)value : -1;
            }
        }

        /// <summary>Free bytes as the file service reports them, -1 when it does not answer.</summary>
        public long GetAvailableDisk()
        {
            return this.FileSystem.GetFreeSpace();
        }

        /// <summary>Whether the whole file system can be reached (the afc2 service starts).</summary>
        public bool Jailbreaked
        {
            get
            {
                using (Service service = new Service(this.handle))
                {
                    if (!this.StartSession())
                    {
                        return false;
                    }
                    try
                    {
                        return service.Create(JailbreakFileService);
                    }
                    finally
                    {
                        this.StopSession();
                    }
                }
            }
        }

        /// <summary>The media partition; made again after it was disposed.</summary>
        public FileSystemManger FileSystem
        {
            get
            {
                lock (this.sessionLock)
                {
                    if (this.fileSystem == null || this.fileSystem.AfcHandle == IntPtr.Zero)
                    {
                        this.fileSystem = new FileSystemManger(this);
                    }
                    return this.fileSystem;
                }
            }
        }

        /// <summary>Asks the device to restart (diagnostics_relay); true when it accepted.</summary>
        public bool Reboot()
        {
            if (!this.StartSession())
            {
                return false;
            }
            try
            {
                using (Service service = new Service(this.handle))
                {
                    if (!service.Create(DiagnosticsRelayService))
                    {
                        return false;
                    }
                    NSDictionary request = new NSDictionary();
                    request.Add("Request", "Restart");
                    NSPropertyList reply;
                    if (!service.NetSend(PListHelper.ToPlist(request)) || !service.ReceivePacket(out reply) || reply == null)
                    {
                        return false;
                    }
                    return string.Equals(reply.ContentDict.TryGetValue("Status", string.Empty), "Success", StringComparison.Ordinal);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("SmartDevice Reboot failed: " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                this.StopSession();
            }
        }

        /// <summary>A device value: string, long or bool; null when the device has none or does not answer.</summary>
        private object GetValue(string domain, string key)
        {
            if (!this.StartSession())
            {
                return null;
            }
            try
            {
                using (CFString cfDomain = domain == null ? null : new CFString(domain))
                using (CFString cfKey = new CFString(key))
                {
                    IntPtr value = AppleMobileDeviceAPI.AMDeviceCopyValue(this.handle, cfDomain == null ? IntPtr.Zero : cfDomain.Handle, cfKey.Handle);
                    if (value == IntPtr.Zero)
                    {
                        return null;
                    }
                    try
                    {
                        UIntPtr type = AppleMobileDeviceAPI.CFGetTypeID(value);
                        if (type == AppleMobileDeviceAPI.CFStringGetTypeID())
                        {
                            return new CFString(value).ToString();
                        }
                        if (type == AppleMobileDeviceAPI.CFBooleanGetTypeID())
                        {
                            return AppleMobileDeviceAPI.CFBooleanGetValue(value);
                        }
                        long number;
                        if (type == AppleMobileDeviceAPI.CFNumberGetTypeID() && AppleMobileDeviceAPI.CFNumberGetValue(value, 4, out number))
                        {
                            return number;
                        }
                        return null;
                    }
                    finally
                    {
                        AppleMobileDeviceAPI.CFRelease(value);
                    }
                }
            }
            finally
            {
                this.StopSession();
            }
        }

        private bool SetValue(string domain, string key, string value)
        {
            if (!this.StartSession())
            {
                return false;
            }
            try
            {
                using (CFString cfDomain = domain == null ? null : new CFString(domain))
                using (CFString cfKey = new CFString(key))
                using (CFString cfValue = new CFString(value ?? string.Empty))
                {
                    return AppleMobileDeviceAPI.AMDeviceSetValue(this.handle, cfDomain == null ? IntPtr.Zero : cfDomain.Handle, cfKey.Handle, cfValue.Handle) == 0;
                }
            }
            finally
            {
                this.StopSession();
            }
        }
    }
}
