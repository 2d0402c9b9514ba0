/*
 * Step identifier enum; only Unknown (0) is declared, so default(TaskStep) is Unknown.
 */
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    public enum TaskStep
	{
		Unknown
	}
}
