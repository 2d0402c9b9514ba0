using System;
using System.IO;

namespace ZALRELIN.Common
{
    public static class FileUtils
    {
        /// <summary>
        /// Deletes a file (read-only too) without throwing; true when the file is gone.
        /// </summary>
        public static bool SafeDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return !File.Exists(path);
            }
            catch (Exception error)
            {
                Loger.Write("SafeDeleteFile " + path + ": ", error);
                return false;
            }
        }

        public static void SetCreationTime(this FileStream stream, DateTime time)
        {
            stream.Flush();
            File.SetCreationTime(stream.Name, time);
        }

        public static void SetLastWriteTime(this FileStream stream, DateTime time)
        {
            stream.Flush();
            File.SetLastWriteTime(stream.Name, time);
        }
    }
}
