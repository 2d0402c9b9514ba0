namespace GALTENEX.Optimization.IOS.Interop
{
    /// <summary>
    /// Progress callback of the native backup and restore: the percentage done; returns 0.
    /// </summary>
    public delegate int BackupAndResotreProgressCall(int percent);
}
