namespace ZALRELIN.Tasks.Download
{
    /// <summary>
    /// 当目标文件存在时的下载行为
    /// </summary>
    public enum DownloadFileExistBehavior
    {
        /// <summary>
        /// 如果文件存在则跳过这个任务。
        /// </summary>
        ExistSkip = 0,
        /// <summary>
        /// 如果文件存在且修改时间与标准文件修改时间相同则跳过这个任务。
        /// </summary>
        TimeSizeMatchSkip,
        /// <summary>
        /// 完全替换已存在的文件。
        /// </summary>
        Replace,
        /// <summary>
        /// 采用新的文件名保存下载文件。
        /// </summary>
        Rename,
        SimpleSkip = ExistSkip
    }
}
