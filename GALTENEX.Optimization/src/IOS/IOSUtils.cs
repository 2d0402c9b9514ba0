using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Helpers for the device's databases and files: values of data rows (int.MinValue,
    /// long.MinValue, double.MinValue, string.Empty or null when the column is missing or NULL),
    /// Apple times (seconds since 1970 or 2001), files and GUID-like ids.
    /// </summary>
    public static class IOSUtils
    {
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // a time beyond this many seconds is in nanoseconds (message dates from iOS 11 on)
        private const long MaxSeconds = 0xFFFFFFFFL;
        private static readonly Random random = new Random();

        #region DataRow

        private static object GetValue(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column))
            {
                return null;
            }
            object value = row[column];
            return value is DBNull ? null : value;
        }

        public static int SafeGetInt(DataRow row, string column)
        {
            object value = GetValue(row, column);
            try
            {
                return value == null ? int.MinValue : Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return int.MinValue;
            }
        }

        public static long SafeGetLong(DataRow row, string column)
        {
            object value = GetValue(row, column);
            try
            {
                return value == null ? long.MinValue : Convert.ToInt64(value);
            }
            catch (Exception)
            {
                return long.MinValue;
            }
        }

        public static double SafeGetDouble(DataRow row, string column)
        {
            object value = GetValue(row, column);
            try
            {
                return value == null ? double.MinValue : Convert.ToDouble(value);
            }
            catch (Exception)
            {
                return double.MinValue;
            }
        }

        public static string SafeGetStr(DataRow row, string column)
        {
            object value = GetValue(row, column);
            return value == null ? string.Empty : Convert.ToString(value);
        }

        public static byte[] SafeGetBuffer(DataRow row, string column)
        {
            return GetValue(row, column) as byte[];
        }

        #endregion

        #region Time

        public static DateTime DateTimeFrom1970(long seconds)
        {
            return Epoch1970.AddSeconds(seconds).ToLocalTime();
        }

        public static DateTime DateTimeFrom2001(long seconds)
        {
            return Epoch2001.AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// A time in seconds or, when too large for seconds, in nanoseconds since 1970.
        /// </summary>
        public static DateTime DateTimeFrom1970_8(long time)
        {
            return DateTimeFrom1970(ToSeconds(time));
        }

        /// <summary>
        /// A time in seconds or, when too large for seconds, in nanoseconds since 2001.
        /// </summary>
        public static DateTime DateTimeFrom2001_8(long time)
        {
            return DateTimeFrom2001(ToSeconds(time));
        }

        public static long DateTimeTo1970(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch1970).TotalSeconds;
        }

        public static long DateTimeTo2001(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch2001).TotalSeconds;
        }

        private static long ToSeconds(long time)
        {
            return Math.Abs(time) > MaxSeconds ? time / 1000000000L : time;
        }

        #endregion

        #region Files

        /// <summary>
        /// Copies a file; false when the source is missing, the target exists and may not be
        /// overwritten, or the copy fails.
        /// </summary>
        public static bool TransFile(string source, string target, bool overwrite)
        {
            try
            {
                if (!File.Exists(source) || (!overwrite && File.Exists(target)))
                {
                    return false;
                }
                File.Copy(source, target, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("TransFile failed: " + ex.Message, LogerLevel.Error);
                return false;
            }
        }

        public static long GetFileSize(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public static bool GetFileSHA1(string path, out string hash)
        {
            hash = string.Empty;
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (SHA1 sha1 = SHA1.Create())
                {
                    hash = ByteArrayHelper.ToHexString(sha1.ComputeHash(stream));
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetFileSHA1 failed: " + ex.Message, LogerLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Deletes what a folder holds, and the folder itself when deleteSelf.
        /// </summary>
        public static void DelDir(string dir, bool deleteSelf)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return;
            }
            if (deleteSelf)
            {
                Directory.Delete(dir, true);
                return;
            }
            foreach (string file in Directory.GetFiles(dir))
            {
                File.Delete(file);
            }
            foreach (string sub in Directory.GetDirectories(dir))
            {
                Directory.Delete(sub, true);
            }
        }

        /// <summary>
        /// The name of a file from a device path ("/" separated).
        /// </summary>
        public static string GetiOSFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Joins a device folder and a name with "/".
        /// </summary>
        public static string PathCombile(string dir, string name)
        {
            if (string.IsNullOrEmpty(dir))
            {
                return name;
            }
            if (string.IsNullOrEmpty(name))
            {
                return dir;
            }
            return dir.TrimEnd('/') + "/" + name.TrimStart('/');
        }

        #endregion

        #region Bytes and text

        /// <summary>
        /// Index of the first occurrence of pattern in data at or after start, or -1.
        /// </summary>
        public static int FindIndex(byte[] data, byte[] pattern, int start)
        {
            if (data == null || pattern == null || pattern.Length == 0)
            {
                return -1;
            }
            for (int i = Math.Max(start, 0); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// CRC-16 (polynomial 0x8005, reflected, initial value 0) of the first length bytes.
        /// </summary>
        public static int GetCrc_16(byte[] data, int length)
        {
            int crc = 0;
            for (int i = 0; i < length && i < data.Length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// The text between head and end, or string.Empty.
        /// </summary>
        public static string GetChildKey(string text, string head, string end)
        {
            int start = text.IndexOf(head, StringComparison.Ordinal);
            if (start < 0)
            {
                return string.Empty;
            }
            start += head.Length;
            int stop = text.IndexOf(end, start, StringComparison.Ordinal);
            return stop < 0 ? string.Empty : text.Substring(start, stop - start);
        }

        public static bool IsEmail(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Turns the HTML body of a note (whose author is given) into its text.
        /// </summary>
        public static void CutHTMLLables(ref string content, string author)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            string text = Regex.Replace(content, @"<br\s*/?>|</div>|</p>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            text = text.Replace("&nbsp;", " ").Replace("&lt;", "<").Replace("&gt;", ">")
                .Replace("&quot;", "\"").Replace("&amp;", "&");
            content = text.Trim();
        }

        #endregion

        #region Ids

        public static int GenerateRandomIntId()
        {
            lock (random)
            {
                return random.Next(1, int.MaxValue);
            }
        }

        /// <summary>
        /// True when the first id is greater than the second, both read as big-endian numbers.
        /// </summary>
        public static bool CompareGuid(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return first != null;
            }
            if (first.Length != second.Length)
            {
                return first.Length > second.Length;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return first[i] > second[i];
                }
            }
            return false;
        }

        /// <summary>
        /// The id (the bytes of a Guid) plus one, read as a big-endian number.
        /// </summary>
        public static Guid IncreaseGuid(byte[] id)
        {
            byte[] result = (byte[])id.Clone();
            for (int i = result.Length - 1; i >= 0; i--)
            {
                if (++result[i] != 0)
                {
                    break;
                }
            }
            return new Guid(result);
        }

        #endregion
    }
}
