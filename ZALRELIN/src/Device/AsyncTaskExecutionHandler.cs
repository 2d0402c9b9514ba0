/*
 * Callback shape that takes an executing task and caller state, and returns a bool.
 */
namespace ZALRELIN.Device {
    public delegate bool AsyncTaskExecutionHandler(IAsyncTaskExecution sender, object userState);
}
