using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>A file or folder on the device, as GetFileInfo reads it.</summary>
    public class DevFileInfo
    {
        public string Name;
        public long Size;
        public FileType Type;
        public DateTime ModifyTime;
        public DateTime CreateTime;
    }

    /// <summary>
    /// The device's files over AFC: the media partition (AFCTYPE.AFC) or, on a jailbroken device, the
    /// whole file system (AFCTYPE.AFC2). Paths are device paths; "DCIM" means the same as "/DCIM".
    /// </summary>
    public class SmartFileSystem : IDisposable
    {
        /// <summary>Bytes per AFC read or write.</summary>
        public const int MaxWirte = 1024 * 1024;

        private IntPtr serviceConnection;
        private IntPtr afcHandle;
        private volatile bool stopWrite;

        public SmartFileSystem(SmartDevice device) : this(device, AFCTYPE.AFC)
        {
        }

        public SmartFileSystem(SmartDevice device, AFCTYPE type)
        {
            string serviceName = type == AFCTYPE.AFC2 ? "com.apple.afc2" : "com.apple.afc";
            if (!device.StartSession())
            {
                return;
            }
            try
            {
                IntPtr connection;
                using (Interop.CFString name = new Interop.CFString(serviceName))
                {
                    if (AppleMobileDeviceAPI.AMDeviceSecureStartService(device.deviceHandle, name.Handle, IntPtr.Zero, out connection) != 0)
                    {
                        Loger.WriteLine("SmartFileSystem cannot start " + serviceName, LogerLevel.Error);
                        return;
                    }
                }
                IntPtr afc;
                if (AppleMobileDeviceAPI.AFCConnectionOpen(AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(connection), 0, out afc) != 0)
                {
                    AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(connection);
                    return;
                }
                this.serviceConnection = connection;
                this.afcHandle = afc;
            }
            finally
            {
                device.StopSession();
            }
        }

        /// <summary>The AFC connection; zero when the service could not start or after Dispose.</summary>
        public IntPtr AfcHandle
        {
            get { return this.afcHandle; }
        }

        /// <summary>Set to make running copies stop.</summary>
        public bool StopWrite
        {
            get { return this.stopWrite; }
        }

        public void SetStopWriteFile(bool stop)
        {
            this.stopWrite = stop;
        }

        #region listing
        /// <summary>The files in the folder, as full device paths.</summary>
        public string[] GetFiles(string path)
        {
            return this.GetFiles(path, FileType.File);
        }

        /// <summary>The files (FileType.File) or the subfolders (FileType.Folder) of the folder, as full device paths.</summary>
        public string[] GetFiles(string path, FileType type)
        {
            List<string> result = new List<string>();
            foreach (string name in this.ReadDirectory(path))
            {
                string child = Combine(path, name);
                DevFileInfo info;
                if (this.GetFileInfo(out info, child) && info.Type == type)
                {
                    result.Add(child);
                }
            }
            return result.ToArray();
        }

        /// <summary>The subfolders of the folder, as full device paths.</summary>
        public string[] GetDirectories(string path)
        {
            return this.GetFiles(path, FileType.Folder);
        }

        private List<string> ReadDirectory(string path)
        {
            List<string> names = new List<string>();
            IntPtr dir;
            if (this.afcHandle == IntPtr.Zero ||
                AppleMobileDeviceAPI.AFCDirectoryOpen(this.afcHandle, Encoding.UTF8.GetBytes(Normalize(path)), out dir) != 0)
            {
                return names;
            }
            try
            {
                IntPtr entry;
                while (AppleMobileDeviceAPI.AFCDirectoryRead(this.afcHandle, dir, out entry) == 0 && entry != IntPtr.Zero)
                {
                    string name = StringUtils.StringFromUTF8(entry);
                    if (name != "." && name != "..")
                    {
                        names.Add(name);
                    }
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AFCDirectoryClose(this.afcHandle, dir);
            }
            return names;
        }
        #endregion

        #region info
        public bool GetFileInfo(out DevFileInfo info, string path)
        {
            info = new DevFileInfo();
            string normalized = Normalize(path);
            info.Name = normalized == "/" ? "/" : normalized.Substring(normalized.LastIndexOf('/') + 1);
            IntPtr dictionary;
            if (this.afcHandle == IntPtr.Zero ||
                AppleMobileDeviceAPI.AFCFileInfoOpen(this.afcHandle, Encoding.UTF8.GetBytes(normalized), out dictionary) != 0)
            {
                return false;
            }
            try
            {
                foreach (KeyValuePair<string, string> pair in ReadKeyValues(dictionary))
                {
                    long number;
                    long.TryParse(pair.Value, out number);
                    switch (pair.Key)
                    {
                        case "st_size":
                            info.Size = number;
                            break;
                        case "st_ifmt":
                            info.Type = pair.Value == "S_IFDIR" ? FileType.Folder : FileType.File;
                            break;
                        case "st_mtime":
                            info.ModifyTime = FromNanoseconds(number);
                            break;
                        case "st_birthtime":
                            info.CreateTime = FromNanoseconds(number);
                            break;
                    }
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AFCKeyValueClose(dictionary);
            }
            return true;
        }

        public bool FileExists(string path)
        {
            DevFileInfo info;
            return this.GetFileInfo(out info, path) && info.Type == FileType.File;
        }

        public bool DirectoryExists(string path)
        {
            DevFileInfo info;
            return this.GetFileInfo(out info, path) && info.Type == FileType.Folder;
        }

        /// <summary>Free bytes of the file system, -1 when it does not answer.</summary>
        public long GetFreeSpace()
        {
            IntPtr dictionary;
            if (this.afcHandle == IntPtr.Zero || AppleMobileDeviceAPI.AFCDeviceInfoOpen(this.afcHandle, out dictionary) != 0)
            {
                return -1;
            }
            try
            {
                long free = -1;
                foreach (KeyValuePair<string, string> pair in ReadKeyValues(dictionary))
                {
                    if (pair.Key == "FSFreeBytes")
                    {
                        long.TryParse(pair.Value, out free);
                    }
                }
                return free;
            }
            finally
            {
                AppleMobileDeviceAPI.AFCKeyValueClose(dictionary);
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> ReadKeyValues(IntPtr dictionary)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            IntPtr key, value;
            while (AppleMobileDeviceAPI.AFCKeyValueRead(dictionary, out key, out value) == 0 && key != IntPtr.Zero)
            {
                pairs.Add(new KeyValuePair<string, string>(StringUtils.StringFromUTF8(key), StringUtils.StringFromUTF8(value)));
            }
            return pairs;
        }

        private static DateTime FromNanoseconds(long nanoseconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(nanoseconds / 100).ToLocalTime();
        }
        #endregion

        #region changes
        /// <summary>Creates the folder and its missing parents; true when it exists afterwards.</summary>
        public bool CreateDirectory(string path)
        {
            return this.afcHandle != IntPtr.Zero &&
                AppleMobileDeviceAPI.AFCDirectoryCreate(this.afcHandle, Encoding.UTF8.GetBytes(Normalize(path))) == 0;
        }

        /// <summary>Deletes a file; with throwOnError a failure raises an IOException instead of returning false.</summary>
        public bool DeleteFile(string path, bool throwOnError)
        {
            bool deleted = this.afcHandle != IntPtr.Zero &&
                AppleMobileDeviceAPI.AFCRemovePath(this.afcHandle, Encoding.UTF8.GetBytes(Normalize(path))) == 0;
            if (!deleted && throwOnError)
            {
                throw new IOException("Cannot delete " + path);
            }
            return deleted;
        }

        /// <summary>
        /// Deletes everything in the folder; with deleteSelf the folder itself too. True when all of it
        /// is gone (a missing folder counts as deleted).
        /// </summary>
        public bool DeleteDirectory(string path, bool deleteSelf)
        {
            if (!this.DirectoryExists(path))
            {
                return !this.FileExists(path);
            }
            bool ok = true;
            foreach (string name in this.ReadDirectory(path))
            {
                string child = Combine(path, name);
                if (this.DirectoryExists(child))
                {
                    ok &= this.DeleteDirectory(child, true);
                }
                else
                {
                    ok &= this.DeleteFile(child, false);
                }
            }
            if (deleteSelf && Normalize(path) != "/")
            {
                ok &= this.DeleteFile(path, false);
            }
            return ok;
        }

        /// <summary>Writes the bytes as the whole file (created or truncated).</summary>
        public bool WriteFile(string path, byte[] data)
        {
            long fileRef;
            if (this.afcHandle == IntPtr.Zero ||
                AppleMobileDeviceAPI.AFCFileRefOpen(this.afcHandle, Encoding.UTF8.GetBytes(Normalize(path)), (int)EAfcOperationModes.eAFC_FOPEN_WRONLY, 0, out fileRef) != 0)
            {
                return false;
            }
            bool ok = true;
            for (int done = 0; ok && done < data.Length; done += MaxWirte)
            {
                int length = Math.Min(MaxWirte, data.Length - done);
                byte[] chunk = data;
                if (done != 0 || length != data.Length)
                {
                    chunk = new byte[length];
                    Array.Copy(data, done, chunk, 0, length);
                }
                ok = AppleMobileDeviceAPI.AFCFileRefWrite(this.afcHandle, fileRef, chunk, length) == 0;
            }
            return AppleMobileDeviceAPI.AFCFileRefClose(this.afcHandle, fileRef) == 0 && ok;
        }
        #endregion

        #region reading
        /// <summary>The whole file in memory, or null when it cannot be read.</summary>
        public Stream ReadFile(string path, out long size)
        {
            size = 0;
            Stream stream = this.Open(path, OpenMode.ReadOnly, 0, -1);
            if (stream != null)
            {
                size = stream.Length;
            }
            return stream;
        }

        /// <summary>
        /// Reads length bytes (all when negative) from offset of the file into a read-only stream;
        /// null when the file cannot be opened.
        /// </summary>
        public Stream Open(string path, OpenMode mode, long offset, int length)
        {
            long fileRef;
            if (this.afcHandle == IntPtr.Zero ||
                AppleMobileDeviceAPI.AFCFileRefOpen(this.afcHandle, Encoding.UTF8.GetBytes(Normalize(path)), (int)mode, 0, out fileRef) != 0)
            {
                return null;
            }
            MemoryStream content = new MemoryStream();
            try
            {
                if (offset > 0 && AppleMobileDeviceAPI.AFCFileRefSeek(this.afcHandle, fileRef, offset, 0) != 0)
                {
                    return null;
                }
                byte[] buffer = new byte[MaxWirte];
                while (length < 0 || content.Length < length)
                {
                    uint count = (uint)(length < 0 ? MaxWirte : Math.Min(MaxWirte, length - content.Length));
                    if (AppleMobileDeviceAPI.AFCFileRefRead(this.afcHandle, fileRef, buffer, ref count) != 0 || count == 0)
                    {
                        break;
                    }
                    content.Write(buffer, 0, (int)count);
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AFCFileRefClose(this.afcHandle, fileRef);
            }
            return new MemoryStream(content.ToArray(), false);
        }
        #endregion

        private static string Normalize(string path)
        {
            string trimmed = (path ?? string.Empty).Trim().Replace('\\', '/').TrimEnd('/');
            return trimmed.StartsWith("/", StringComparison.Ordinal) ? trimmed : "/" + trimmed;
        }

        private static string Combine(string folder, string name)
        {
            string normalized = Normalize(folder);
            return normalized == "/" ? "/" + name : normalized + "/" + name;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.afcHandle != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AFCConnectionClose(this.afcHandle);
                this.afcHandle = IntPtr.Zero;
            }
            if (this.serviceConnection != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(this.serviceConnection);
                this.serviceConnection = IntPtr.Zero;
            }
        }

        ~SmartFileSystem()
        {
            this.Dispose(false);
        }
    }
}
