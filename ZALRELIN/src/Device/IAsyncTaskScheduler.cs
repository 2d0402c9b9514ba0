/*
 * Holds schedulable tasks that can be added, removed, cleared, suspended and resumed. One task or
 * the whole schedule can then be started, synchronously or not, and OnTaskCompleted receives
 * finished tasks.
 */
namespace ZALRELIN.Device
{
    public interface IAsyncTaskScheduler
    {
        bool Add(ISchedulableAsyncTask task);
        bool Remove(ISchedulableAsyncTask task);
        void Clear();
        void Suspend();
        bool Resume();

        bool Start(ISchedulableAsyncTask task);
        bool StartSchedule(bool synchronous);
        void OnTaskCompleted(ISchedulableAsyncTask task);
    }
}
