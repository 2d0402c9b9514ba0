/*
 * Collects independent helpers for strings, most of them extension methods: case conversion and
 * whitespace tests that accept null, two joins, reading zero-terminated UTF-8 from native memory,
 * array comparisons, replacing line breaks, stripping control characters, CJK detection, and
 * conversions to char or int arrays. The detectors check either the current culture's LCID or
 * fixed UTF-16 code-unit ranges. No state is shared, and only the one-argument SplitLines calls
 * another member.
 */
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace System
{
    public static class StringUtils
    {
        /// <summary>
        /// Null comes back unchanged instead of throwing; any other input goes through the
        /// culture-sensitive ToUpper.
        /// </summary>
        public static string SafeToUpper(
            this string This)
        {
            if (This == null)
            {
                return This;
            }

            return This.ToUpper();
        }

        public static string SafeToLower(
            this string This)
        {
            if (This == null)
            {
                return This;
            }

            return This.ToLower();
        }

        /// <summary>
        /// Null and empty both give true, because the loop returns false only when it meets a
        /// character that is not whitespace.
        /// </summary>
        public static bool IsNullOrWhiteSpace(
            this string This)
        {
            if (This != null)
            {
                for (int i = 0; i < This.Length; i++)
                {
                    if (!char.IsWhiteSpace(This[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static string Join(
            string separator,
            params object[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            // A null first value empties the whole result even when later values exist: Join(",",
            // null, "a") gives "" while Join(",", "a", null) gives "a,". Null values after the
            // first still receive their separator.
            if (values.Length == 0 || values[0] == null)
            {
                return string.Empty;
            }
            if (separator == null)
            {
                separator = string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            string strValue = values[0].ToString();
            if (strValue != null)
            {
                builder.Append(strValue);
            }

            for (int i = 1; i < values.Length; i++)
            {
                builder.Append(separator);
                if (values[i] != null)
                {
                    strValue = values[i].ToString();
                    if (strValue != null)
                    {
                        builder.Append(strValue);
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Unlike the params overload, a null first element is skipped rather than ending the join,
        /// so the values null and "a" with "," give ",a".
        /// </summary>
        public static string Join<T>(
            string separator,
            IEnumerable<T> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (separator == null)
            {
                separator = string.Empty;
            }
            // The using block disposes the enumerator on both the early empty return and the
            // normal return.
            using (IEnumerator<T> enumerator = values.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return string.Empty;
                }

                StringBuilder builder = new StringBuilder();
                if (enumerator.Current != null)
                {
                    var strValue = enumerator.Current.ToString();
                    if (strValue != null)
                    {
                        builder.Append(strValue);
                    }
                }
                while (enumerator.MoveNext())
                {
                    builder.Append(separator);
                    if (enumerator.Current != null)
                    {
                        var strValue = enumerator.Current.ToString();
                        if (strValue != null)
                        {
                            builder.Append(strValue);
                        }
                    }
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Walks bytes from the pointer until it finds a zero byte, then decodes exactly that many
        /// bytes as UTF-8. The memory must contain a terminator, or the scan runs past the buffer.
        /// IntPtr.Zero returns null.
        /// </summary>
        public static unsafe string StringFromUTF8(IntPtr utf8Ptr)
        {
            if (utf8Ptr != IntPtr.Zero)
            {
                sbyte* pb = (sbyte*)(void*)utf8Ptr;
                sbyte* pbStrEnd = pb;
                while ((*pbStrEnd) != 0)
                { // iterate until null terminator
                    ++pbStrEnd;
                }
                int count = (int)(pbStrEnd - pb);
                // The count leaves out the terminator, so a native string holding only the zero
                // byte gives "".
                return new string(pb, 0, count, Encoding.UTF8);
            }
            return null;
        }

        public static bool CharInArray(this char ch, char[] array)
        {
            foreach (char item in array)
            {
                if (ch == item)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Two null arrays give false, not true. Every pair of elements is compared even after a
        /// mismatch, using ordinal string.Equals.
        /// </summary>
        public static bool StringArrayEquals(string[] a, string[] b)
        {
            var result = a != null && b != null && a.Length == b.Length;
            if (result)
            {
                for (int i = 0; i < a.Length; i++)
                {
                    result &= string.Equals(a[i], b[i]);
                }
            }
            return result;
        }

        public static string SplitLines(this string This)
        {
            // The default break is the verbatim two-character text backslash-n, not a newline
            // character. So text holding a literal \n sequence is turned into real
            // Environment.NewLine breaks.
            return SplitLines(This, @"\n");
        }

        public static string SplitLines(this string This, string linebreak)
        {
            return string.IsNullOrEmpty(This) ? This : This.Replace(linebreak, Environment.NewLine);
        }

        public static string TrimControlChars(this string This, int maxCount)
        {
            if (This == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(This.Length);
            // maxCount caps the characters kept, not the characters scanned. "a\tbc" with maxCount
            // 2 gives "ab", and a zero or negative maxCount gives "". Null input gives "" rather
            // than null.
            for (int idx = 0, copied = 0; idx < This.Length && copied < maxCount; ++idx)
            {
                if (!char.IsControl(This, idx))
                {
                    sb.Append(This, idx, 1);
                    ++copied;
                }
            }

            return sb.ToString();
        }

        public static bool IsCJKCulture()
        {
            bool result = false;
            // Only the exact LCIDs listed below count; any other culture, including one that
            // differs only by region or sort, returns false.
            int lcid = CultureInfo.CurrentCulture.LCID;
            switch (lcid)
            {
                case 1041:            // Japanese
                case 1042:            // Korean
                case 66577:           // Japanese_Unicode
                case 66578:           // Korean_Unicode
                case 1028:            // Chinese_Taiwan_Stroke
                case 1066:            // Vietnamese
                case 1105:            // Tibetan 
                case 2052:            // Chinese_PRC
                case 3076:            // Chinese_HongKong
                case 4100:            // Chinese_Singapore_Pinyin
                case 5124:            // Chinese_Macau_Stroke
                case 133124:          // Chinese_PRC_Stroke
                case 197636:          // Chinese_Taiwan_Bopomofo
                    {
                        result = true;
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Determines whether [contains CJK].
        /// </summary>
        /// <param name="value">value.</param>
        /// <returns>true for CJK, false for any others.</returns>
        public static bool ContainsCJK(this string value)
        {
            if (value != null)
            {
                foreach (char c in value)
                {
                    // The tests run on single UTF-16 code units: 0x0800–0x9FBB and 0xAC00–0xD7FF.
                    // Surrogate halves start at 0xD800, so characters above the Basic Multilingual
                    // Plane never match.
                    if ((c >= 0x0800 && c <= 0x9FBB) || (c >= 0xAC00 && c <= 0xD7FF))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool ContainsChinese(this string This)
        {
            if (This != null)
            {
                foreach (char c in This)
                {
                    if (c >= 0x4E00 && c <= 0x9FBB)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool ContainsJapanese(this string This)
        {
            if (This != null)
            {
                foreach (char c in This)
                {
                    // This span ends just below 0x4E00, where ContainsChinese's range begins, so
                    // one code unit matches at most one of the two. For example, U+3042 matches
                    // here and not there.
                    if (c >= 0x0800 && c < 0x4E00)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool ContainsKorean(this string This)
        {
            if (This != null)
            {
                foreach (char c in This)
                {
                    if (c >= 0xAC00 && c <= 0xD7FF)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// These three overloads differ only in the out parameter's type, so the caller's variable
        /// picks the conversion. For the array forms, null input gives a null array.
        /// </summary>
        public static void ToWCharArray(this string value, out char[] charArray)
        {
            if (value != null)
            {
                charArray = value.ToCharArray();
            }
            else
            {
                charArray = null;
            }
        }

        public static void ToWCharArray(this string value, out int[] charArray)
        {
            if (value != null)
            {
                charArray = new int[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    // Each UTF-16 code unit is widened to its int value, for example "A" becomes
                    // {65}. A surrogate pair stays as two entries.
                    charArray[i] = (int)value[i];
                }
            }
            else
            {
                charArray = null;
            }
        }

        public static void ToWCharArray(this string value, out string str)
        {
            str = value;
        }
    }
}
