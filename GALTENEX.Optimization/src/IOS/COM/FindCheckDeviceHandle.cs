/*
 * Delegate type that receives a device handle as a raw pointer.
 */
using System;

namespace GALTENEX.Optimization.IOS.COM
{
    public delegate void FindCheckDeviceHandle(IntPtr handle);
}
