/*
 * Interop types for device file calls: a sequential file or directory record with three BSTR
 * strings, plus seek-origin and open-mode codes.
 */
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.COM
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DevFileOrDirInfo
    {
        public uint iBlocks;
        public uint nlink;
        /// <summary>
        /// Sequential layout puts this 64-bit size after two 32-bit counts, at offset 8.
        /// </summary>
        public long iSize;
        [MarshalAs(UnmanagedType.BStr)]
        public string szMTime;
        [MarshalAs(UnmanagedType.BStr)]
        public string szBirthTime;
        [MarshalAs(UnmanagedType.BStr)]
        public string szIfmt;
    }

    public enum emDevFileSeekType : int
    {
        emDevSeekSet = 0,
        emDevSeekCur,
        emDevSeekEnd
    }

    public enum emDevFileOperateType : int
    {
        /// <summary>
        /// The values skip 4, so only these exact codes can be passed.
        /// </summary>
        emDevFileReadOnly = 1,
        emDevFileOverride = 2,
        emDevFileCreate = 3,
        emDevFileAdditional = 5
    }
}
