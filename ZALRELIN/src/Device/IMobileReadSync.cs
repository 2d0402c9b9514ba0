/*
 * Read side of sync: Load starts an IAsyncTask, and the properties report sync state, version and
 * supported directions.
 */
namespace ZALRELIN.Device
{
    public interface IMobileReadSync
	{
        IAsyncTask Load(SyncCompletedHandler completed, object userState);

        SyncState SyncState { get; }

        int SyncVersion { get; }

        MobileSyncSupports SyncSupports { get; }
    }
}
