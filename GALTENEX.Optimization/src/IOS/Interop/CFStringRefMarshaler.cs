/*
 * Converts native string references returned from interop calls into managed strings by wrapping
 * each pointer in a CFString, with the runtime obtaining one shared marshaler through GetInstance.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

using CVPixelBufferRef = System.IntPtr;
using System.Runtime.InteropServices.ComTypes;

namespace GALTENEX.Optimization.IOS.Interop
{
    [Obfuscation(ApplyToMembers = false)]
    public sealed class CFStringRefMarshaler : ICustomMarshaler
    {
        private static CFStringRefMarshaler instance;

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return IntPtr.Zero;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // A zero pointer maps to a null string, so no wrapper is built around it.
            if (pNativeData != IntPtr.Zero)
            {
                CFString cfstr = new CFString(pNativeData);
                return cfstr.ToString();
            }
            else
            {
                return null;
            }
        }

        public void CleanUpNativeData(IntPtr pNativeData) { }

        public void CleanUpManagedData(object managedObj) { }

        public int GetNativeDataSize()
        {
            // Returning -1 tells the marshaler that the native data has no fixed size.
            return -1;
        }

        [Obfuscation]
        public static ICustomMarshaler GetInstance(string cookie)
        {
            // The cookie is ignored, so every call site shares this one lazily created object.
            if (instance == null)
                instance = new CFStringRefMarshaler();
            return instance;
        }
    }
}
