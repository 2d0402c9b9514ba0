using System;

namespace ZALRELIN.Common
{
    public static class OSUtils
    {
        public static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
    }
}
