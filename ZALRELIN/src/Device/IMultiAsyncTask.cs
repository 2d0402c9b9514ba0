/*
 * Exposes the child tasks as an array of IAsyncTask.
 */
namespace ZALRELIN.Device {
    /// <summary>
    /// 有子任务的异步任务。相当于嵌套任务。
    /// </summary>
    public interface IMultiAsyncTask
    {
        IAsyncTask[] Tasks { get; }
    }
}
