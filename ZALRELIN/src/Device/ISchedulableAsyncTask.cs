/*
 * Task that can join an IAsyncTaskScheduler and be started by it, synchronously or not.
 */
namespace ZALRELIN.Device
{
    public interface ISchedulableAsyncTask : IAsyncTask
    {
        IAsyncTaskScheduler Scheduler { get; }

        bool AddToSchedule(IAsyncTaskScheduler scheduler);

        bool StartByScheduler(IAsyncTaskScheduler scheduler, bool synchronous);
    }
}
