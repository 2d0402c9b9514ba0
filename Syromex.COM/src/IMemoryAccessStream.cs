using System;
using System.Runtime.InteropServices;

namespace Syromex.COM
{
   #region Enumeration Definitions

    /// <summary>
    /// Summary description for STATFLAG.</summary>
    public enum STATFLAG
    {
        /// <summary>
        /// Values are implicit (0, 1, 2), so reordering or inserting members shifts them.
        /// </summary>
        DEFAULT,
        NONAME,
        NOOPEN
    }
    /// <summary>
    /// Summary description for STGLockType.</summary>
    public enum STGLockType
    {
        /// <summary>
        /// Powers of two so the values can be combined as bits, e.g. Write | OnlyOnce is 5.
        /// </summary>
        Write = 1,
        Exclusive = 2,
        OnlyOnce = 4
    }
    /// <summary>
    /// Summary description for STGType.</summary>
    public enum STGType
    {
        Storage=1,
        Stream=2,
        LockBytes=3,
        Property=4
    }

    /// <summary>
    /// Summary description for STGM.</summary>
    internal enum STGM
    {
        /// <summary>
        /// Read.
        /// </summary>
        READ                 = 0x00000000,

        /// <summary>
        /// Write.
        /// </summary>
        WRITE                = 0x00000001,

        /// <summary>
        /// ReadWrite.
        /// </summary>
        READWRITE            = 0x00000002
    }

    /// <summary>
    /// Summary description for RpcAuthnLevel.</summary>
    internal enum RpcAuthnLevel : int
    {
        /// <summary>
        /// Default.
        /// </summary>
        Default         = 0,

        /// <summary>
        /// None.
        /// </summary>
        None            = 1,

        /// <summary>
        /// Connect.
        /// </summary>
        Connect         = 2,

        /// <summary>
        /// Call.
        /// </summary>
        Call            = 3,

        /// <summary>
        /// Pkt.
        /// </summary>
        Pkt             = 4,

        /// <summary>
        /// PktIntegrity.
        /// </summary>
        PktIntegrity    = 5,

        /// <summary>
        /// PktPrivacy.
        /// </summary>
        PktPrivacy      = 6
    };


    /// <summary>
    /// Summary description for RpcImpLevel.</summary>
    internal enum RpcImpLevel : int
    {
        /// <summary>
        /// Default.
        /// </summary>
        Default       = 0,

        /// <summary>
        /// Anonymous.
        /// </summary>
        Anonymous     = 1,

        /// <summary>
        /// Identify.
        /// </summary>
        Identify      = 2,

        /// <summary>
        /// Impersonate.
        /// </summary>
        Impersonate   = 3,

        /// <summary>
        /// Delegate.
        /// </summary>
        Delegate      = 4
    };

    /// <summary>
    /// Summary description for REGCLS.</summary>
    [Flags]
    internal enum REGCLS : uint
    {
        /// <summary>
        /// SINGLEUSE is zero, so under [Flags] it means no bits set, and HasFlag(SINGLEUSE) is
        /// always true; MULTIPLEUSE | SUSPENDED gives 5.
        /// </summary>
        SINGLEUSE                       = 0,
        MULTIPLEUSE                     = 1,
        MULTI_SEPARATE                  = 2,
        SUSPENDED                       = 4,
        SURROGATE                       = 8,
    }

    #endregion

    /// <summary>
    /// IMemoryAccessStream.
    /// </summary>
    [ComVisible(true), ComImport,
    Guid("C381AFBD-ACF1-43DB-B5EE-A69F42DB0863")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMemoryAccessStream
    {
        /// <summary>
        /// Member order fixes the vtable slots after the IDispatch methods, so reordering or
        /// inserting members breaks binding to the native object. Without PreserveSig, a failing
        /// HRESULT surfaces as an exception and the returned int is the retval value; len caps one
        /// call below 2 GB, and buf must stay valid until the call returns.
        /// </summary>
        int Read([In]IntPtr buf, [In]int len);
        int Write([In]IntPtr buf, [In]int len);
    }
}
