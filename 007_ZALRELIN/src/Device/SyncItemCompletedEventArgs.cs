namespace ZALRELIN.Device
{
    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);
}
