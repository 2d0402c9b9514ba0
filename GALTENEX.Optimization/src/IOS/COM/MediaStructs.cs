/*
 * Fixed-layout records for recordings and photo or video entries, copied between managed and
 * native memory.
 */
using System;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.COM
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RecordingInfo
    {
        public UInt32 ulID;
        public Single fLengthTime;
       /// <summary>
       /// With no CharSet given, these inline strings use the default ANSI marshaling. SizeConst 16
       /// is therefore a 16-byte buffer that holds at most 15 characters plus the terminator.
       /// </summary>
       [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public String szDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public String szTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public String szLocation;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PhotoVedio
    {
        /// <summary>
        /// This buffer takes 304 bytes inline, ahead of the three numeric fields.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 304)]
        public String szLocate;
        public Int32 iType;
        public Int32 iLocateID;
        public UInt64 iFilesize;
    }
    
}
