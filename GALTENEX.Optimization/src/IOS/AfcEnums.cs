namespace GALTENEX.Optimization.IOS
{
    /// <summary>Which file service a SmartFileSystem opens: the media partition, or the whole file system (jailbroken devices).</summary>
    public enum AFCTYPE
    {
        AFC,
        AFC2
    }

    /// <summary>AFC file open modes.</summary>
    public enum EAfcOperationModes
    {
        eAFC_FOPEN_RDONLY = 1,
        /// <summary>Write; creates or truncates the file.</summary>
        eAFC_FOPEN_WRONLY = 3
    }

    /// <summary>How SmartFileSystem.Open opens a device file.</summary>
    public enum OpenMode
    {
        ReadOnly = EAfcOperationModes.eAFC_FOPEN_RDONLY
    }
}
