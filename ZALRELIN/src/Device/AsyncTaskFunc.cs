namespace ZALRELIN.Device {
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc(AsyncTask task);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1>(AsyncTask task, T1 arg1);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2>(AsyncTask task, T1 arg1, T2 arg2);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6, in T7>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7, T8 arg8);
    /// <summary>
    /// 执行异步任务的代理的表示形式。
    /// </summary>
    public delegate bool AsyncTaskFunc<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8, in T9>(AsyncTask task, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7, T8 arg8, T9 arg9);
}
