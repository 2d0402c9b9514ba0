namespace ZALRELIN.Device
{
    /// <summary>
    /// 可控制的异步任务
    /// </summary>
    public interface IAsyncTaskControl : IAsyncTask
	{
		/// <summary>
		/// This is typed as IAsyncTask, not IAsyncTaskControl, so a parent does not itself have to
		/// be controllable.
		/// </summary>
		IAsyncTask ParentTask { get; }

		/// <summary>
		/// 异步启动任务。
		/// </summary>
		/// <returns></returns>
		bool Start();
        /// <summary>
        /// 同步启动任务。
        /// </summary>
        /// <returns>任务执行结果。</returns>
        bool Run();
        /// <summary>
        /// This is the synchronous overload that also takes a parent task; its parameter type
        /// matches ParentTask.
        /// </summary>
        bool Run(IAsyncTask parentTask);
		/// <summary>
		/// 等待任务结束后执行Completed事件
		/// </summary>
		/// <param name="parentTask"></param>
		/// <param name="millisecondsTimeout"></param>
		/// <returns></returns>
	    bool WaitDone(IAsyncTask parentTask, int millisecondsTimeout);
        /// <summary>
        /// 取消当前及所有子任务
        /// </summary>
        void CancelAll();
	}
}
