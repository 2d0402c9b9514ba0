using System;

namespace GALTENEX.Optimization.IOS
{
    public delegate void BackupPathChangedHandler(object sender, BackupPathChangedEventArgs e);

    public delegate void BackupDataTypeFinishedHandler(object sender, BackupDataTypeFinishedEventargs e);

    public class BackupPathChangedEventArgs : EventArgs
    {
        private readonly string path;

        public BackupPathChangedEventArgs(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The file the backup has just created.
        /// </summary>
        public string Path
        {
            get { return path; }
        }
    }

    public class BackupDataTypeFinishedEventargs : EventArgs
    {
        private readonly RecoverDataType dataType;

        public BackupDataTypeFinishedEventargs(RecoverDataType dataType)
        {
            this.dataType = dataType;
        }

        /// <summary>
        /// The kinds of data whose backup files are complete.
        /// </summary>
        public RecoverDataType DataType
        {
            get { return dataType; }
        }
    }
}
