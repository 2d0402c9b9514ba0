namespace GALTENEX.Optimization.IOS.COM
{
    /// <summary>
    /// Called when the front end cancels the running erase (command plist OperationType 2222).
    /// </summary>
    public delegate void CancelCmd();
}
