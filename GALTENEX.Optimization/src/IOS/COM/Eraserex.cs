/*
 * Binds managed code to a native library loaded from the executable's folder. Each wrapper class
 * stores a native object handle and forwards its instance methods to static P/Invoke entry points,
 * passing that handle as the first argument. IOSFactory maps each wrapper type to a class-id
 * string and uses it when creating and releasing native objects. The required order is: construct
 * the wrapper (which creates the handle), make calls, then Release. After Release the handle is
 * IntPtr.Zero, and any later call passes zero to native code.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using CFDictionaryRef = System.IntPtr;
using System.Data.SQLite;
using System.Xml.Serialization;

namespace GALTENEX.Optimization.IOS.COM
{
    /// <summary>
    /// Managed wrapper around a native object that erases data from SQLite databases and prepares
    /// reset resources.
    /// </summary>
    public class IEraserSqlitedb
    {
        /// <summary>
        /// Native object handle obtained from IOSFactory. It is IntPtr.Zero if creation failed or
        /// after Release.
        /// </summary>
        private IntPtr handle;
        /// <summary>
        /// All three strings are marshaled as UTF-16 (LPWStr). ExactSpelling stops the runtime from
        /// searching for A/W-suffixed variants of the entry point name.
        /// </summary>
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "EraserSqlistDB", ExactSpelling = true)]
        public static extern int EraserSqlistDB(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string szDbpath, [MarshalAs(UnmanagedType.LPWStr)]string dbname, [MarshalAs(UnmanagedType.LPWStr)] string szDumpDir);
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "ResetiOSDevice", ExactSpelling = true)]
        public static extern int ReleaseResetResource(IntPtr handle, bool bJailbreak, int osVerMajor, [MarshalAs(UnmanagedType.LPWStr)] string pSavepath);

        /// <summary>
        /// Creates the native object immediately. A failure is not raised here; it only leaves the
        /// handle at IntPtr.Zero.
        /// </summary>
        public IEraserSqlitedb()
        {
            handle = IOSFactory.CreateObjectPtr(typeof(IEraserSqlitedb));
        }
        /// <summary>
        /// Frees the native object under this type's class id and clears the handle, so the wrapper
        /// must not be used afterwards.
        /// </summary>
        public void Release()
        {
            IOSFactory.ReleaseObj(typeof(IEraserSqlitedb), handle);
            handle = System.IntPtr.Zero;
        }
        /// <summary>
        /// Although the managed name differs, this overload goes to the native "ResetiOSDevice"
        /// entry point through the extern above.
        /// </summary>
        public int ReleaseResetResource(bool bJailbreak, int osVerMajor, string savepath)
        {
            return ReleaseResetResource(handle, bJailbreak, osVerMajor, savepath);
        }

        public int EraserSqlistDB(string dbpath, string dbname, string dumpdir)
        {
            return EraserSqlistDB(handle, dbpath, dbname, dumpdir);
        }
    }
    /// <summary>
    /// Wrapper around a native backup object that offers backup, restore, backup-password
    /// management and ending the mobile backup process. It follows the same handle lifecycle as
    /// IEraserSqlitedb.
    /// </summary>
    public class ITunesBackup
    {
        private IntPtr handle;

        /// <summary>
        /// The device id is marshaled as an ANSI string (LPStr), while paths and passwords are
        /// passed as BSTRs. The progress delegate is passed to native code as a function pointer.
        /// </summary>
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "Backup", ExactSpelling = true)]
        public static extern int Backup(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string uuid, [MarshalAs(UnmanagedType.BStr)] string Savepath, [MarshalAs(UnmanagedType.FunctionPtr)] Interop.BackupAndResotreProgressCall callProgress);
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "Restore", ExactSpelling = true)]
        public static extern int Restore(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string uuid, [MarshalAs(UnmanagedType.BStr)] string Savepath, [MarshalAs(UnmanagedType.BStr)] string Password, [MarshalAs(UnmanagedType.FunctionPtr)] Interop.BackupAndResotreProgressCall callProgress);
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "ChangePassword", ExactSpelling = true)]
        public static extern int ChangePassword(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string uuid, [MarshalAs(UnmanagedType.BStr)] string Oldpass, [MarshalAs(UnmanagedType.BStr)] string Newpass);
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "ClearPassword", ExactSpelling = true)]
        public static extern int ClearPassword(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string uuid, [MarshalAs(UnmanagedType.BStr)] string Oldpass);
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "AddPassword", ExactSpelling = true)]
        public static extern int AddPassword(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string uuid, [MarshalAs(UnmanagedType.BStr)] string Newpass);
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "KillAppleMobileBackup", ExactSpelling = true)]
        public static extern int KillAppleMobileBackup(IntPtr handle);
        /// <summary>
        /// Asks IOSFactory for a native object registered under CLSID_IiTunesBackup. The handle
        /// stays IntPtr.Zero if that fails.
        /// </summary>
        public ITunesBackup()
        {
            handle = IOSFactory.CreateObjectPtr(typeof(ITunesBackup));
        }
        public void Release()
        {
            IOSFactory.ReleaseObj(typeof(ITunesBackup), handle);
            handle = System.IntPtr.Zero;
        }

        /// <summary>
        /// The delegate becomes a native function pointer. It stays valid only while the delegate
        /// is reachable, so callers must keep a reference for as long as native code may invoke it.
        /// </summary>
        public int Backup(string uuid, string Savepath, Interop.BackupAndResotreProgressCall callProgress)
        {
            return Backup(handle, uuid, Savepath, callProgress);
        }
        public int Restore(string uuid, string Savepath, string Password, Interop.BackupAndResotreProgressCall callProgress)
        {
            return Restore(handle, uuid, Savepath, Password, callProgress);
        }

        public int ChangePassword(string uuid, string Oldpass, string Newpass)
        {
            return ChangePassword(handle, uuid, Oldpass, Newpass);
        }
        public int ClearPassword(string uuid, string Oldpass)
        {
            return ClearPassword(handle, uuid, Oldpass);
        }
        public int AddPassword(string uuid, string Newpass)
        {
            return AddPassword(handle, uuid, Newpass);
        }
        public int KillAppleMobileBackup()
        {
            return KillAppleMobileBackup(handle);
        }
    }

    /// <summary>
    /// Creates and releases native objects by class id. A wrapper type is turned into its id
    /// through a table that is filled once in the static constructor.
    /// </summary>
    public static class IOSFactory
    {
        public static readonly string CLSID_IEraserSqlitedb = "7BD1B66F-5484-4e31-82A8-9624075881FA";
        public static readonly string CLSID_IiTunesBackup = "7762EE5C-36C9-4d00-8153-68CB13CF5E86";

        /// <summary>
        /// Maps a wrapper Type to its class-id string. It is written only in the static constructor
        /// and read everywhere else.
        /// </summary>
        private static Hashtable guid2InterfaceTable = new Hashtable();

        /// <summary>
        /// The class id goes through a custom marshaler from the COM.Net assembly, and the call
        /// uses the Cdecl convention. A return of 0 means ppObj holds a new native object.
        /// </summary>
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "CreateMobileDevMgr", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CreateMobileDevMgr([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, COM.Net, Version=3.0.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string cid, out IntPtr ppObj);
        [DllImport("@executable_path/libEraseriMobile.dylib", EntryPoint = "ReleaseObj", ExactSpelling = true)]
        public static extern void ReleaseObj([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.WSTRMarshaler, COM.Net, Version=3.0.0.0, Culture=neutral, PublicKeyToken=a0a98582c8d3e9fb")] string cid, IntPtr handle);

        /// <summary>
        /// Registers the only two types the factory knows about. Any other Type makes the create
        /// methods return null or IntPtr.Zero.
        /// </summary>
        static IOSFactory()
        {
            guid2InterfaceTable.Add(typeof(IEraserSqlitedb), CLSID_IEraserSqlitedb);
            guid2InterfaceTable.Add(typeof(ITunesBackup), CLSID_IiTunesBackup);
        }

        /// <summary>
        /// 创建指定的类对象
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns></returns>
        public static object CreateObject(Type type)
        {
            object obj; int ret;
            // Succeeds only when the type is registered and native creation returns 0. The
            // resulting handle is wrapped as a COM runtime object through
            // Marshal.GetObjectForIUnknown.
            if (guid2InterfaceTable.ContainsKey(type) &&
                (ret = CreateMobileDevMgr((string)guid2InterfaceTable[type], out obj)) == 0)
                return obj;
            else
                return null;
        }

        /// <summary>
        /// 创建指定的类对象的指针
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns></returns>
        public static IntPtr CreateObjectPtr(Type type)
        {
            IntPtr handle;
            // An unregistered type and a native failure both produce IntPtr.Zero, so callers
            // cannot tell the two cases apart.
            if (guid2InterfaceTable.ContainsKey(type) &&
                 CreateMobileDevMgrPtr((string)guid2InterfaceTable[type], out handle) == 0)
            {
                return handle;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Unregistered types are ignored silently. For a registered type, the native release is
        /// called with that type's class id and the given handle.
        /// </summary>
        public static void ReleaseObj(Type type, IntPtr handle)
        {
            if (guid2InterfaceTable.ContainsKey(type))
                ReleaseObj((string)guid2InterfaceTable[type], handle);
        }

        /// <summary>
        /// This overload differs from the extern only in its out parameter type (object instead of
        /// IntPtr). It creates a raw handle through CreateMobileDevMgrPtr and converts it to a
        /// runtime-callable wrapper only when the return code is 0.
        /// </summary>
        private static int CreateMobileDevMgr(string cid, out object obj)
        {
            IntPtr handle;
            int ret = CreateMobileDevMgrPtr(cid, out handle);
            if (ret == 0)
            {
                obj = Marshal.GetObjectForIUnknown(handle);
                return ret;
            }
            else
            {
                obj = null;
                return ret;
            }
        }
        /// <summary>
        /// Any exception thrown by the extern call, for example when the library or entry point
        /// cannot be loaded, is logged and turned into a return code of -1 with a zero handle.
        /// </summary>
        private static int CreateMobileDevMgrPtr(string cid, out IntPtr obj)
        {
            try
            {
                return CreateMobileDevMgr(cid, out obj);
            }
            catch (Exception e)
            {
                obj = IntPtr.Zero;
                Loger.WriteLine(e.Message, LogerLevel.Error);
                return -1;
            }
        }
    }
}
