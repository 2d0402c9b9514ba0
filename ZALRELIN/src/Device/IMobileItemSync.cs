/*
 * Saves one item asynchronously, returning an IAsyncTask and calling a per-item completion
 * handler.
 */
namespace ZALRELIN.Device
{
    public interface IMobileItemSync
    {
        IAsyncTask Save(SyncItemCompletedHandler completed, object userState);
    }
}
