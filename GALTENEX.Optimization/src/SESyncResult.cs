namespace GALTENEX.Optimization
{
    /// <summary>
    /// How a GALTENEX task ended; numbered as ZALRELIN's SyncResult.
    /// </summary>
    public enum SESyncResult
    {
        Unknown = 0,
        Success = 1,
        Failed = 2,
        Timeout = 3,
        Cancelled = 4
    }
}
