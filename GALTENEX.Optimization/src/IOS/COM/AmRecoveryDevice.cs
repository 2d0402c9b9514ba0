namespace GALTENEX.Optimization.IOS.COM
{
    /// <summary>
    /// A device in DFU or recovery mode, as the recovery callbacks receive it.
    /// </summary>
    public struct AmRecoveryDevice
    {
    }
}
