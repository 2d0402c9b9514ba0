/*
 * Read-write sync that adds a Save overload with both whole-list and per-item handlers.
 */
namespace ZALRELIN.Device
{
    public interface IMobileListSync : IMobileSync
    {
        IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState);
    }
}
