using System;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.COM
{
    /// <summary>
    /// A call of the call history as the scan reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ScanCallHistory
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrPhoneNumber;

        public Int64 llDate;

        public Int32 nDuration;
    }
}
