/*
 * Cdecl delegate types that native device code calls for notifications, event strings, and
 * recovery or DFU connects and disconnects. A delegate handed to native code must stay referenced
 * while native code can still call it, or the garbage collector may free it.
 */
using System;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.COM
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callback_info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceEventSink(IntPtr str,IntPtr user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RecoveryConnectCallback(IntPtr device,IntPtr ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RecoveryDisconnectCallback(IntPtr device, IntPtr ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DfuConnectCallback(IntPtr device, IntPtr ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DfuDisconnectCallback(IntPtr device, IntPtr ctx);
}
