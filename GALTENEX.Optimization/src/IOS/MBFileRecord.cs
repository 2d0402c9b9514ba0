using System;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// One file or folder of an iTunes backup's manifest (a row of Manifest.db's Files table).
    /// </summary>
    public class MBFileRecord
    {
        /// <summary>fileID: sha1("Domain-relativePath"), the backup file's name</summary>
        public string key;
        public string Domain;
        public string Path;
        public MbdbFileType Fileytype;
        public long FileLength;
        public int Mode;
        public long inode;
        public DateTime TimeCreated;
        public DateTime TimeModify;
        public DateTime TimeAccess;
    }
}
