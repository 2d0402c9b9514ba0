/*
 * Task end outcomes visible to COM; Unknown is 0, so an unset status reads as Unknown.
 */
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
	/// <summary>
	/// 任务结束状态
	/// </summary>
    [ComVisible(true)]
	public enum TaskCompletedStatus
	{
		Unknown,
		Success,
		Failure,
		Timeout,
        Cancelled
	}
}
