namespace ZALRELIN.Device
{
    public interface ISyncTaskEvents
    {
        event SyncCompletedHandler Completed;
        event CancelableProgressChangedEventHandler ProgressChanged;
    }
}
