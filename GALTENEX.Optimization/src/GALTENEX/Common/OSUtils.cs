/*
 * Reports the Windows version, bitness and related flags of the running system. The static
 * constructor computes all of them once, at type initialization, into read-only fields.
 * InitOSVersion maps the Environment.OSVersion platform and major and minor numbers to a
 * FriendlyOSVersion value, calling GetVersionEx only for 5.x minors above 1. The XP, Vista and
 * Win7 flags compare that value numerically. Bitness comes from GetNativeSystemInfo, and IsWoW64
 * combines it with the pointer size of the process.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using ZALRELIN.Common;

namespace GALTENEX.Common
{
	public static class OSUtils
	{
		/// <summary>
		/// Left at the enum's default value when InitOSVersion matches no case, for example an
		/// unlisted Win32Windows minor or a non-Windows platform.
		/// </summary>
		public static readonly FriendlyOSVersion OSVersion;
		public static readonly  bool             IsWindowsXPOrUp;
		public static readonly  bool             IsVistaOrUp;
        public static readonly bool             IsWin7OrUp;
        public static readonly OSBits            OSBits;
		public static readonly  bool             IsWoW64;
		public static readonly  bool             PlatformIsUnicode;
        

        [DllImport("kernel32.dll", SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        internal static extern void GetNativeSystemInfo([In, Out] ref SYSTEM_INFO lpSystemInfo);


		#region Native

		/// <summary>
		/// Must match the native OSVERSIONINFOEX layout field for field. szCSDVersion is marshalled
		/// as a fixed 128-character buffer, and dwOSVersionInfoSize has to be set before calling
		/// GetVersionEx.
		/// </summary>
		public struct OSVERSIONINFOEX
		{
			public uint dwOSVersionInfoSize;
			public uint dwMajorVersion;
			public uint dwMinorVersion;
			public uint dwBuildNumber;
			public uint dwPlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string szCSDVersion;
			public ushort wServicePackMajor;
			public ushort wServicePackMinor;
			public ushort wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

        const short PROCESSOR_ARCHITECTURE_INTEL = 0;
        const short PROCESSOR_ARCHITECTURE_IA64 = 6;
        const short PROCESSOR_ARCHITECTURE_AMD64 = 9;
        // This is 0xFFFF.
        const int PROCESSOR_ARCHITECTURE_UNKNOWN = 65535;

        const byte VER_NT_WORKSTATION = 1;

		[DllImport("kernel32", SetLastError = true)]
		static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);

		#endregion
		
		static OSUtils()
		{
			InitOSVersion(ref OSVersion);
			// These flags rely on the enum's numeric order following release order, because they
			// compare values cast to int.
			IsWindowsXPOrUp = (int)OSVersion >= (int)FriendlyOSVersion.XP;
			IsVistaOrUp     = (int)OSVersion >= (int)FriendlyOSVersion.Vista;
            IsWin7OrUp = (int)OSVersion >= (int)FriendlyOSVersion.Win7;
			// SystemDefaultCharSize is 2 on Unicode platforms and 1 on ANSI ones.
			PlatformIsUnicode = Marshal.SystemDefaultCharSize > 1;
			// Systems before XP are taken as 32-bit without calling IsPlatformX64.
			if (!IsWindowsXPOrUp)
				OSBits = OSBits.OS32Bits;
			else if (IsPlatformX64())
				OSBits = OSBits.OS64Bits;
			else
				OSBits = OSBits.OS32Bits;
			// True for a 32-bit process, with IntPtr.Size 4, running on a 64-bit system.
			IsWoW64 = OSBits == OSBits.OS64Bits && IntPtr.Size <= 4;
		}
        /// <summary>
        /// GetNativeSystemInfo reports the real processor architecture even to a 32-bit process
        /// under WoW64. Only AMD64 and IA64 count as 64-bit, and every other value, including
        /// unknown, gives false.
        /// </summary>
        public static bool IsPlatformX64()
        {
            SYSTEM_INFO systemInfo = new SYSTEM_INFO();
            bool isOS64Bit = false;
            GetNativeSystemInfo(ref systemInfo);

         
            switch (systemInfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_AMD64:
                case PROCESSOR_ARCHITECTURE_IA64:
                    isOS64Bit = true;
                    break;
                default:
                    isOS64Bit = false;
                    break;
            }
            return isOS64Bit;
        }
		/// <summary>
		/// Checks the current Windows token for the Administrators role. Under UAC, a process that
		/// is not elevated reports false.
		/// </summary>
		public static bool IsAdminUser
		{
			get
			{
				var id = WindowsIdentity.GetCurrent();
				var principal = new WindowsPrincipal(id);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
		
		#region Private methods
		
		private static void InitOSVersion(ref FriendlyOSVersion osVersion)
		{
			OperatingSystem os = Environment.OSVersion;
			switch (os.Platform)
			{
					case PlatformID.Win32Windows:
					switch (os.Version.Minor)
					{
						case 0: osVersion = FriendlyOSVersion.Win95; break;
						case 10: osVersion = FriendlyOSVersion.Win98; break;
						case 90: osVersion = FriendlyOSVersion.WinME; break;
					}
					break;
				case PlatformID.Win32NT:
					switch (os.Version.Major)
					{
						case 3: osVersion = FriendlyOSVersion.NT351; break;
						case 4: osVersion = FriendlyOSVersion.NT40; break;
						case 5:
							switch (os.Version.Minor)
							{
								case 0: osVersion = FriendlyOSVersion.Win2K; break;
								case 1: osVersion = FriendlyOSVersion.XP; break;
								default:
									var osvi = new OSVERSIONINFOEX();
									osvi.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osvi);
									GetVersionEx(ref osvi);
									// Version 5.x with a minor above 1 is split by product type: a
									// workstation maps to XP, and anything else to Win2003.
									if (osvi.wProductType == VER_NT_WORKSTATION)
										osVersion = FriendlyOSVersion.XP;
									else
										osVersion = FriendlyOSVersion.Win2003;
									break;
							}
							break;
						// 6.0 through 6.3 map to Vista, Win7, Win8 and Win81. Higher minors, and
						// any major of 7 or above, fall to UnknownNew.
						case 6: 
							switch (os.Version.Minor)
							{
								case 0: osVersion = FriendlyOSVersion.Vista; break;
								case 1: osVersion = FriendlyOSVersion.Win7; break;
                                case 2: osVersion = FriendlyOSVersion.Win8; break;
                                case 3: osVersion = FriendlyOSVersion.Win81; break;
								default: osVersion = FriendlyOSVersion.UnknownNew; break;
							}
							break;
						default:
							osVersion = FriendlyOSVersion.UnknownNew; break;
					}
					break;
			}
		}
		
		#endregion
	}
}
