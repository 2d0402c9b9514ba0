/*
 * Converts strings between managed text and null-terminated UTF-8 for interop calls. The runtime
 * gets the single shared marshaler from GetInstance; MarshalManagedToNative then encodes into a
 * CoTaskMem buffer that CleanUpNativeData later frees, while MarshalNativeToManaged scans native
 * bytes up to the first zero and decodes them.
 */
using System;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.COM
{
    public sealed class UTF8Marshaler : ICustomMarshaler
    {
        static UTF8Marshaler Instance;
        public unsafe IntPtr MarshalManagedToNative(Object managedObj)
        {
            IntPtr pNativeData;

            if (managedObj == null)
            {
                pNativeData = IntPtr.Zero;
            }
            else
            {
                String s = managedObj as String;
                if (s == null)
                {
                    throw new MarshalDirectiveException("UTF8Marshaler must be used on a string.");
                }
                else
                {
                    Int32 byteCount = Encoding.UTF8.GetByteCount(s);
                    // One byte past the encoded length holds the terminator; for example "é"
                    // encodes to 2 bytes, so 3 are allocated.
                    Byte* pBuffer = (Byte*)Marshal.AllocCoTaskMem(byteCount + 1);
                   
                    fixed (Char* ptrChar = s)
                    {
                        byteCount = Encoding.UTF8.GetBytes(ptrChar, s.Length, pBuffer, byteCount);
                    }
                    pBuffer[byteCount] = 0;
                    pNativeData = new IntPtr(pBuffer);
                }
            }

            return pNativeData;
        }
        public unsafe Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }

            Byte* pBuffer = (Byte*)pNativeData.ToPointer();
            Byte* pCursor = pBuffer;

            // The native buffer must contain a zero byte; the scan stops there, and the terminator
            // is left out of length.
            while (*pCursor != 0) 
            {
                pCursor++;
            }

            Int32 length = (Int32)(pCursor - pBuffer);
            Int32 charCount = Encoding.UTF8.GetCharCount(pBuffer, length);
            String s = new String('\0', charCount);

            // Decoding writes straight into the new string's characters, so no separate char array
            // is allocated.
            fixed (Char* ptrChar = s)
            {
                charCount = Encoding.UTF8.GetChars(pBuffer, length, ptrChar, charCount);
            }

            return s;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // Releases the buffer from MarshalManagedToNative; null input produced IntPtr.Zero,
            // which FreeCoTaskMem ignores.
            Marshal.FreeCoTaskMem(pNativeData);
        }

        public void CleanUpManagedData(Object managedObj)
        {
            // Nothing to do since all data can be garbage collected.
        }

        public Int32 GetNativeDataSize()
        {
            return -1;
        }

        [Obfuscation(Exclude = true)]
        public static ICustomMarshaler GetInstance(String cookie)
        {
            // The cookie is ignored; every call after the first returns the same instance.
            if (Instance == null)
            {
                Instance = new UTF8Marshaler();
            }

            return Instance;
        }
    }
}
