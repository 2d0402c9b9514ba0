/*
 * Wait modes used when executing commands, visible to COM; None is 0, the default value.
 */
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
	/// 执行协议命令时的等待协议。
	/// </summary>
	[ComVisible(true)]
	public enum ExecuteWait
	{
		None,
		UntilIdle,
		UntilTerminated
	}
}
