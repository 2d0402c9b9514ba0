/*
 * Static helpers for byte arrays and raw byte memory: comparing contents, converting to and from
 * hexadecimal text, reading a marshaled structure from a buffer, masking control bytes and filling
 * pointer ranges. The methods share no state. The ToHexString overloads chain down to the
 * offset/count version, and ZeroFill delegates to Fill.
 */
using System;
using System.Linq;
using System.Text;

namespace GALTENEX.Optimization.IOS
{
    public static class ByteArrayHelper
    {
        public static Boolean ContentEquals(Byte[] b1, Byte[] b2)
        {
            // A null on either side counts as unequal, even when both are null.
            if (b1 == null || b2 == null)
            {
                return false;
            }

            if (b1.Length != b2.Length)
            {
                return false;
            }

            // The same reference means the same contents, so the byte loop is skipped.
            if (b1 == b2)
            {
                return true;
            }

            for (Int32 i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static String ToHexString(Byte[] This)
        {
            return ToHexString(This, false);
        }
        public static String ToHexString(Byte[] This, Boolean upperCase)
        {
            return ToHexString(This, 0, This.Length, upperCase);
        }
        /// <summary>
        /// Each byte from offset to offset+count-1 becomes two digits, so 0x0A gives "0a", or "0A"
        /// when upperCase is set.
        /// </summary>
        public static String ToHexString(Byte[] This, Int32 offset, Int32 count, Boolean upperCase)
        {
            StringBuilder builder = new StringBuilder();

            String format;
            if (upperCase)
            {
                format = "X2";
            }
            else
            {
                format = "x2";
            }

            for (Int32 i = offset; i < offset + count; i++)
            {
                builder.Append(This[i].ToString(format));
            }

            return builder.ToString();
        }
        /// <summary>
        /// Reads two hex digits per byte, so "1f" yields the single byte 31; null yields an empty
        /// array.
        /// </summary>
        public static Byte[] FromHex(String value)
        {
            if (value != null)
            {
                Byte[] buffer = new Byte[value.Length / 2];

                for (Int32 i = 0; i * 2 < value.Length; i++)
                {
                    buffer[i] = System.Convert.ToByte(value.Substring(i * 2, 2), 16);
                }

                return buffer;
            }

            return new Byte[0];
        }
        public static unsafe Object ToStructure(Byte[] This, Int32 startIndex, Type type)
        {
            if (System.Runtime.InteropServices.Marshal.SizeOf(type) <= This.Length - startIndex)
            {
                // Pinning keeps the array from moving while Marshal copies out of it. When fewer
                // bytes remain than the marshaled size, the method throws instead.
                fixed (Byte* p = This)
                {                   
                    return System.Runtime.InteropServices.Marshal.PtrToStructure(new IntPtr(p + startIndex), type);
                }
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }
        public static void ReplaceControlChars(Byte[] This, Int32 index, Int32 maxCount, Byte replaceChar)
        {
            if (This != null)
            {
                // j counts replacements, not bytes scanned: with maxCount 2, the bytes 01 41 09 02
                // 03 become R 41 09 R 03.
                for (Int32 i = index, j = 0; i < This.Length && j < maxCount; i++)
                {
                    Byte c = This[i];

                    if (c < 32 && c != 9 && c != 10 && c != 13)
                    {
                        This[i] = replaceChar;
                        j++;
                    }
                }
            }
        }
        public static unsafe void ZeroFill(Byte* p, Int32 start, Int32 count)
        {
            Fill(p, start, count, 0);
        }
        /// <summary>
        /// Writes count bytes starting at p+start; the caller must own that whole range, because
        /// nothing here checks it.
        /// </summary>
        public static unsafe void Fill(Byte* p, Int32 start, Int32 count, Byte value)
        {
            for (Int32 i = start; i < start + count; i++)
            {
                p[i] = value;
            }
        }
    }
}
