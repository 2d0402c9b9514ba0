/*
 * Task contract that adds a NewOutputLine event to every IAsyncTask member.
 */
namespace ZALRELIN.Device
{
	public interface IAsyncReadLineTask : IAsyncTask
	{
        event AsyncTaskReadLineEventHandler NewOutputLine;
    }
}
