/*
 * Combines read and write sync and reports which MobileSyncMethods flags are supported.
 */
namespace ZALRELIN.Device
{
    public interface IMobileSync : IMobileReadSync, IMobileWriteSync
    {
        MobileSyncMethods SupportSyncMethods { get; }
    }
}
