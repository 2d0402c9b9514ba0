/*
 * Works out facts about the running Windows system once, in the static constructor, and exposes
 * them as read-only fields. InitOSVersion must run first because the XP and Vista flags compare
 * against its result. The bitness check calls GetNativeSystemInfo only on XP or later and assumes
 * 32 bits otherwise. IsAdminUser is not cached and queries the current identity on every read.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using GALTENEX.Common;
using ZALRELIN.Common;
using static GALTENEX.Common.OSUtils;

namespace GALTENEX.Optimization.IOS
{
    public static class OSUtils
    {
        /// <summary>
        /// Keeps the enum's default value when the platform or version matches no case in
        /// InitOSVersion.
        /// </summary>
        public static readonly FriendlyOSVersion OSVersion;
        public static readonly bool IsWindowsXPOrUp;
        public static readonly bool IsVistaOrUp;
        public static readonly OSBits OSBits;
        public static readonly bool PlatformIsUnicode;
        private const short PROCESSOR_ARCHITECTURE_INTEL = 0;
        private const short PROCESSOR_ARCHITECTURE_IA64 = 6;
        private const short PROCESSOR_ARCHITECTURE_AMD64 = 9;
        private const int PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);

        /// <summary>
        /// Reports the machine's native architecture even to a 32-bit process running under WOW64,
        /// which is why it decides 64-bit support.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        static OSUtils()
        {
            InitOSVersion(ref OSVersion);
            // These comparisons rely on the enum's underlying values increasing with each release.
            IsWindowsXPOrUp = OSVersion >= FriendlyOSVersion.XP;
            IsVistaOrUp = OSVersion >= FriendlyOSVersion.Vista;
            // SystemDefaultCharSize is 2 on Unicode platforms and 1 on ANSI ones.
            PlatformIsUnicode = Marshal.SystemDefaultCharSize > 1;
            // GetNativeSystemInfo exists only from Windows XP on, so older systems are taken to be
            // 32-bit without calling it.
            if (IsWindowsXPOrUp)
            {
                if (IsPlatformX64())
                    OSBits = OSBits.OS64Bits;
                else
                    OSBits = OSBits.OS32Bits;
            }
            else
                OSBits = OSBits.OS32Bits;
        }

        public static bool IsPlatformX64()
        {
            SYSTEM_INFO lpSystemInfo = new SYSTEM_INFO();
            bool result = false;
            GetNativeSystemInfo(ref lpSystemInfo);
            // Itanium and x64 count as 64-bit; any other value, including
            // PROCESSOR_ARCHITECTURE_INTEL, gives false.
            switch (lpSystemInfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_IA64:
                    result = true;
                    break;
                case PROCESSOR_ARCHITECTURE_AMD64:
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        public static bool IsAdminUser
        {
            get
            {
                // Checks the current process token, so under UAC the filtered token of an
                // administrator account reports false until the process is elevated.
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        private static void InitOSVersion(ref FriendlyOSVersion osVersion)
        {
            OperatingSystem os = Environment.OSVersion;
            PlatformID pid = os.Platform;

            switch (pid)
            {
                case PlatformID.Win32Windows:
                    {
                        // The 9x family is told apart by minor version (4.0, 4.10 and 4.90); any
                        // other minor leaves the value unset.
                        switch (os.Version.Minor)
                        {
                            case 0:
                                osVersion = FriendlyOSVersion.Win95;
                                break;
                            case 10:
                                osVersion = FriendlyOSVersion.Win98;
                                break;
                            case 90:
                                osVersion = FriendlyOSVersion.WinME;
                                break;
                        }
                    }
                    break;
                case PlatformID.Win32NT:
                    {
                        // Major versions above 6 also map to Win8. Without a compatibility
                        // manifest, Windows 8.1 and later report 6.2 here anyway.
                        switch (os.Version.Major)
                        {
                            case 3:
                                osVersion = FriendlyOSVersion.NT351;
                                break;
                            case 4:
                                osVersion = FriendlyOSVersion.NT40;
                                break;
                            case 5:
                                switch (os.Version.Minor)
                                {
                                    case 0:
                                        osVersion = FriendlyOSVersion.Win2K;
                                        break;
                                    case 1:
                                        osVersion = FriendlyOSVersion.XP;
                                        break;
                                    // Version 5.2 is shared by XP x64 and Server 2003; product
                                    // type 1 (VER_NT_WORKSTATION) selects XP.
                                    default:
                                        OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
                                        // The size field must be filled in before GetVersionEx or
                                        // the call fails. Its result is not checked, and on
                                        // failure wProductType stays 0, which selects Win2003.
                                        osVersionInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osVersionInfo);
                                        GetVersionEx(ref osVersionInfo);
                                        if (osVersionInfo.wProductType == 1)
                                            osVersion = FriendlyOSVersion.XP;
                                        else
                                            osVersion = FriendlyOSVersion.Win2003;
                                        break;
                                }
                                break;
                            case 6:
                                switch (os.Version.Minor)
                                {
                                    case 0:
                                        osVersion = FriendlyOSVersion.Vista;
                                        break;
                                    case 1:
                                        osVersion = FriendlyOSVersion.Win7;
                                        break;
                                    // Minor 2 and above, such as 6.2 and 6.3, all map to Win8.
                                    default:
                                        osVersion = FriendlyOSVersion.Win8;
                                        break;
                                }
                                break;
                            default:
                                osVersion = FriendlyOSVersion.Win8;
                                break;
                        }
                    }
                    break;
            }
        }
    }
}
