namespace ZALRELIN.Device
{
    /// <summary>
    /// 提供支持取消操作的
    /// </summary>
    public delegate void CancelableProgressChangedEventHandler(object sender, CancelableProgressChangedEventArgs e);
}
