/*
 * Flag set of sync methods; All is 0x03 (Batch|Smart) and does not include Transaction, 0x04.
 */
using System;

namespace ZALRELIN.Device
{
    [Flags]
    public enum MobileSyncMethods
    {
        None = 0x00,
        Batch = 0x01,
        Smart = 0x02,
        All = 0x01 + 0x02,
        Transaction = 0x04
    }
}
