/*
 * Task lifecycle states visible to COM; None is 0 and so the default, and End is 5.
 */
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
	/// <summary>
	/// 定义异步任务状态。
	/// </summary>
	[ComVisible(true)]
	public enum AsyncTaskState
	{
		None,
		Waiting,
		Starting,
		Working,
		Completed,
		End
	}
}
