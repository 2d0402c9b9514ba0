/*
 * Scheduler contract that adds a settable MaxParallelTaskCount to IAsyncTaskScheduler.
 */
namespace ZALRELIN.Device
{
    public interface IParallelAsyncTaskScheduler : IAsyncTaskScheduler
    {
        int MaxParallelTaskCount { get; set; }
    }
}
