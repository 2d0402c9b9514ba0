/*
 * Kind of change applied to a synced item; Modify aliases Change.
 */
namespace ZALRELIN.Device
{
	public enum SyncItemAction
	{
        None,
		Add,
		Delete,
		Change,
		Modify = Change
	}
}
