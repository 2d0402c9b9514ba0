/*
 * Sync lifecycle values; None is 0, the default for an unset field.
 */
namespace ZALRELIN.Device
{
	public enum SyncState
	{
		None,
		Loading,
		Loaded,
        Saving,
        Error
    }
}
