/*
 * Write side of sync: Save starts an IAsyncTask and reports through SyncCompletedHandler.
 */
namespace ZALRELIN.Device
{
    public interface IMobileWriteSync
	{
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
    }
}
