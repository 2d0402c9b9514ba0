/*
 * Flag set of sync directions; ReadWrite is 1+2 = 3, equal to Read|Write.
 */
using System;

namespace ZALRELIN.Device
{
    [Flags]
    public enum MobileSyncSupports
    {
        None = 0x00,
        Read = 0x01,
        Write = 0x02,
        ReadWrite = Read + Write
    }
}
