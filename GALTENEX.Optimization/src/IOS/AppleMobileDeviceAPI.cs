using System;
using System.Runtime.InteropServices;
using GALTENEX.Optimization.IOS.COM;
using GALTENEX.Optimization.IOS.Interop;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// P/Invoke declarations of Apple's MobileDevice library (and the CoreFoundation calls that go with it).
    /// The library names are the Mac paths; a dllmap in GALTENEX.Optimization.dll.config points them elsewhere.
    /// </summary>
    public static class AppleMobileDeviceAPI
    {
        public const string MobileDeviceLibrary = "/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice";
        public const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

        #region notifications
        [DllImport(MobileDeviceLibrary, EntryPoint = "AMDeviceNotificationSubscribe", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceNotificationSubscribeNative(DeviceNotificationCallback callback, uint unused0, uint unused1, uint cookie, out IntPtr notification);

        /// <summary>Subscribes to device connect and disconnect notifications; true on success.</summary>
        public static bool AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused0, uint unused1, uint cookie, out IntPtr notification)
        {
            return AMDeviceNotificationSubscribeNative(callback, unused0, unused1, cookie, out notification) == 0;
        }

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationUnsubscribe(IntPtr notification);
        #endregion

        #region device
        [DllImport(MobileDeviceLibrary, EntryPoint = "AMDeviceCopyDeviceIdentifier", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringRefMarshaler))]
        public static extern string AMDeviceCopyDeviceUUID(IntPtr device);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceConnect(IntPtr device);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceDisconnect(IntPtr device);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceValidatePairing(IntPtr device);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartSession(IntPtr device);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStopSession(IntPtr device);

        /// <summary>Returns a CoreFoundation object (string, number or boolean) the caller releases, or zero.</summary>
        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyValue(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSetValue(IntPtr device, IntPtr domain, IntPtr key, IntPtr value);
        #endregion

        #region services
        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureStartService(IntPtr device, IntPtr serviceName, IntPtr options, out IntPtr serviceConnection);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionGetSocket(IntPtr serviceConnection);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionInvalidate(IntPtr serviceConnection);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDServiceConnectionSend(IntPtr serviceConnection, byte[] data, UIntPtr length);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDServiceConnectionReceive(IntPtr serviceConnection, byte[] buffer, UIntPtr length);
        #endregion

        #region AFC
        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionOpen(int socket, uint ioTimeout, out IntPtr afc);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionClose(IntPtr afc);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefOpen(IntPtr afc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AfcPathMarshaler))] byte[] path, int mode, int unused, out long fileRef);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefRead(IntPtr afc, long fileRef, byte[] buffer, ref uint length);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefWrite(IntPtr afc, long fileRef, byte[] buffer, int length);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSeek(IntPtr afc, long fileRef, long offset, int whence);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFlushData(IntPtr afc, long fileRef);

        /// <summary>12: the device is full (a write did not fit).</summary>
        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefClose(IntPtr afc, long fileRef);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRemovePath(IntPtr afc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AfcPathMarshaler))] byte[] path);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryCreate(IntPtr afc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AfcPathMarshaler))] byte[] path);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryOpen(IntPtr afc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AfcPathMarshaler))] byte[] path, out IntPtr dir);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryRead(IntPtr afc, IntPtr dir, out IntPtr entry);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryClose(IntPtr afc, IntPtr dir);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileInfoOpen(IntPtr afc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AfcPathMarshaler))] byte[] path, out IntPtr info);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDeviceInfoOpen(IntPtr afc, out IntPtr info);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueRead(IntPtr info, out IntPtr key, out IntPtr value);

        [DllImport(MobileDeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueClose(IntPtr info);
        #endregion

        #region CoreFoundation
        [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFRelease(IntPtr cf);

        [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UIntPtr CFGetTypeID(IntPtr cf);

        [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UIntPtr CFStringGetTypeID();

        [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UIntPtr CFNumberGetTypeID();

        [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern UIntPtr CFBooleanGetTypeID();

        /// <summary>type 4: kCFNumberSInt64Type.</summary>
        [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CFNumberGetValue(IntPtr number, int type, out long value);

        [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CFBooleanGetValue(IntPtr boolean);
        #endregion
    }

    /// <summary>
    /// Passes the UTF-8 bytes of an AFC path (as the callers build them, without a terminating zero)
    /// as a zero-terminated C string.
    /// </summary>
    public sealed class AfcPathMarshaler : ICustomMarshaler
    {
        private static readonly AfcPathMarshaler instance = new AfcPathMarshaler();

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            byte[] path = managedObj as byte[];
            if (path == null)
                return IntPtr.Zero;
            IntPtr native = Marshal.AllocHGlobal(path.Length + 1);
            Marshal.Copy(path, 0, native, path.Length);
            Marshal.WriteByte(native, path.Length, 0);
            return native;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return null;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
                Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }
}
