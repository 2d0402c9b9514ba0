namespace ZALRELIN.Device
{
    /// <summary>
    /// 异步任务工作回调接口。
    /// </summary>
    public delegate bool AsyncTaskWorkCallback(AsyncTask sender, object userState);
}
