using System;
using System.Runtime.InteropServices;
using GALTENEX.Optimization.IOS.COM;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>The start of MobileDevice's device record (dev_ptr of a notification).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AMDDevice
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] unknown0;
        public int device_id;
        public int product_id;
        /// <summary>char*: the device's identifier.</summary>
        public IntPtr serial;
        public int lockdown_conn;
    }

    /// <summary>What MobileDevice hands to a DeviceNotificationCallback.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AMDeviceNotificationCallbackInfo
    {
        public IntPtr dev_ptr;
        public NotificationMessage msg;
    }
}
