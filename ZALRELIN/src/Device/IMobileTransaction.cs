/*
 * Transaction contract whose Commit runs as an IAsyncTask reporting through SyncCompletedHandler,
 * with BatchCount exposed.
 */
namespace ZALRELIN.Device
{
    public interface IMobileTransaction
    {
        // 开始事务。返回true成功开始事务，返回false则不属于新事务，原因是未使用任何事务或在一个现有事务中进行。
        bool BeginTransaction();
        void Rollback();
        IAsyncTask Commit(SyncCompletedHandler completed, object userState);

        int BatchCount { get; }
    }
}
