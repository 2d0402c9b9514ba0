using System;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.Interop
{
    /// <summary>A CoreFoundation string: wraps a CFStringRef, or creates one (then released on Dispose).</summary>
    public class CFString : IDisposable
    {
        [DllImport(AppleMobileDeviceAPI.CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringCreateWithCString(IntPtr allocator, byte[] text, CFStringEncoding encoding);

        [DllImport(AppleMobileDeviceAPI.CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringGetLength(IntPtr text);

        [DllImport(AppleMobileDeviceAPI.CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringGetMaximumSizeForEncoding(IntPtr length, CFStringEncoding encoding);

        [DllImport(AppleMobileDeviceAPI.CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CFStringGetCString(IntPtr text, byte[] buffer, IntPtr size, CFStringEncoding encoding);

        private IntPtr handle;
        private bool owned;

        public CFString(IntPtr handle)
        {
            this.handle = handle;
        }

        public CFString(string text)
        {
            byte[] utf8 = System.Text.Encoding.UTF8.GetBytes(text + "\0");
            this.handle = CFStringCreateWithCString(IntPtr.Zero, utf8, CFStringEncoding.UTF8);
            this.owned = true;
        }

        public IntPtr Handle
        {
            get { return this.handle; }
        }

        public override string ToString()
        {
            if (this.handle == IntPtr.Zero)
                return null;
            long length = CFStringGetLength(this.handle).ToInt64();
            long size = CFStringGetMaximumSizeForEncoding(new IntPtr(length), CFStringEncoding.UTF8).ToInt64() + 1;
            byte[] buffer = new byte[size];
            if (!CFStringGetCString(this.handle, buffer, new IntPtr(size), CFStringEncoding.UTF8))
                return null;
            int end = Array.IndexOf(buffer, (byte)0);
            return System.Text.Encoding.UTF8.GetString(buffer, 0, end < 0 ? buffer.Length : end);
        }

        public void Dispose()
        {
            if (this.owned && this.handle != IntPtr.Zero)
                AppleMobileDeviceAPI.CFRelease(this.handle);
            this.handle = IntPtr.Zero;
        }
    }
}
