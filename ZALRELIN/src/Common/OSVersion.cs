/*
 * Declares plain value types: enums for operating system versions, bit width, processor
 * architecture and Windows product type, a sequentially laid out system-information struct, and a
 * set of log-level flags. None of them has behaviour of its own. What matters is their numeric
 * values, because code compares them or passes them to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
    public enum FriendlyOSVersion
    {
        Unknown,
        //Linux
        Unix,
        MaxOSX,
        Linux,
        FreeBSD,
        //Windows9x
        Win95,
        Win98,
        WinME,
        //Windows NT
        NT351,
        NT40,
        Win2K,
        XP,
        Win2003,
        Vista,
        Win2008,
        Win7,
        Win2008R2,
        Win8,
        Win81,
        Win10,
        WinNewer,
        /// <summary>
        /// UnknownNew shares WinNewer's value, so the two names compare equal, and ToString on that
        /// value may print either name.
        /// </summary>
        UnknownNew = WinNewer
    }

    public enum OSBits
    {
        Unknown,
        OS16Bits,
        OS32Bits,
        OS64Bits,
    }

    public enum ProcessorArchitecture
    {
        X86 = 0,
        IA64 = 6,
        AMD64 = 9,
        Unknown = 65535,
    }

    public enum WindowsProductType
    {
        NTWorkStation = 1,
        NTDomainController,
        NTServer
    }

    /// <summary>
    /// Sequential layout keeps the fields in the order declared. The IntPtr fields make the
    /// struct's size follow the process's pointer width.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_INFO
    {
        // the order of fields is important as the struct used when call GetNativeSystemInfo
        public Int16 wProcessorArchitecture;
        public Int16 wReserved;
        public int dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public IntPtr dwActiveProcessorMask;
        public int dwNumberOfProcessors;
        public int dwProcessorType;
        public int dwAllocationGranularity;
        public Int16 wProcessorLevel;
        public Int16 wProcessorRevision;
    }

    [Flags]
    public enum LogLevel
    {
        None = 0x00,
        Trace = 0x01,
        Debug = 0x02,
        Info = 0x04,
        Warn = 0x08,
        Error = 0x10,

        /// <summary>
        /// Combined masks: ErrorTrace is 0x11 (Trace 0x01 | Error 0x10) and All is 0x1F. Test a
        /// single level with a bitwise AND or HasFlag, not equality.
        /// </summary>
        ErrorTrace = (Trace | Error),
        Default    = ErrorTrace,
        All        = (Trace | Debug | Info | Warn | Error),
    }
}
