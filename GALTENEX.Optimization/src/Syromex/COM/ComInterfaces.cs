/*
 * COM interop declarations: a class-factory interface with a fixed IID, a dual interface for
 * checking and releasing an object, and registration and storage-mode codes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Syromex.COM
{
    [ComImport]
    [ComVisible(false)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000001-0000-0000-C000-000000000046")]
    public interface IClassFactory
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, and LPStruct passes the
        /// Guid by pointer.
        /// </summary>
        [PreserveSig]
        int CreateInstance([MarshalAs(UnmanagedType.Interface)] Object pUnkOuter, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out Object ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }

    [ComImport]
    [Guid("3C4C4614-EE1D-4db9-BC2D-A09746667975")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComObjectAlive
    {
        /// <summary>
        /// Marshaling the return as Error keeps it an HRESULT, so a failure code comes back as a
        /// value and is not thrown.
        /// </summary>
        [PreserveSig]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Error)]
        int IsAlive();

        [PreserveSig]
        [DispId(2)]
        void Dispose();
    }

    [Flags]
    internal enum REGCLS : uint
    {
        /// <summary>
        /// SINGLEUSE is zero, so a bitwise flag test can never detect it; compare for equality
        /// instead.
        /// </summary>
        SINGLEUSE = 0,
        MULTIPLEUSE = 1,
        MULTI_SEPARATE = 2,
        SUSPENDED = 4,
        SURROGATE = 8
    }

    internal enum STGM : int
    {
        READ = 0,
        WRITE = 1,
        READWRITE = 2
    }
}
