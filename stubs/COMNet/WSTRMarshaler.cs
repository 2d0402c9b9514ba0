// Stand-in for the maker's COM.Net assembly (not in the repository): only the custom marshaler that
// IOSFactory.CreateMobileDevMgr (003 COM/Eraserex.cs) names, "System.Runtime.InteropServices.WSTRMarshaler,
// COM.Net". Mono aborts the process when a named custom marshaler cannot be loaded, so it must exist.
// It passes a string as a zero-terminated UTF-16 string (a wide string, as its name says).
using System.Reflection;

[assembly: AssemblyVersion("3.0.0.0")]

namespace System.Runtime.InteropServices
{
	public sealed class WSTRMarshaler : ICustomMarshaler
	{
		static readonly WSTRMarshaler instance = new WSTRMarshaler();

		public static ICustomMarshaler GetInstance(string cookie)
		{
			return instance;
		}

		public IntPtr MarshalManagedToNative(object managedObj)
		{
			string text = managedObj as string;
			return text == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni(text);
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			return pNativeData == IntPtr.Zero ? null : Marshal.PtrToStringUni(pNativeData);
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			if (pNativeData != IntPtr.Zero)
				Marshal.FreeCoTaskMem(pNativeData);
		}

		public void CleanUpManagedData(object managedObj)
		{
		}

		public int GetNativeDataSize()
		{
			return -1;
		}
	}
}
