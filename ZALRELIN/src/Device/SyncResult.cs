/*
 * Outcome codes for sync operations; Failed and Succeeded are aliases.
 */
using System;

namespace ZALRELIN.Device
{
	public enum SyncResult
	{
		Unknown,
		Success,
		Failure,
		[Obsolete]
		Failed = Failure,
        Timeout,
        Cancelled,
        Succeeded = Success
    }
}
