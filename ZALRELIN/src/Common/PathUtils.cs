using System;
using System.IO;

namespace ZALRELIN.Common
{
    public static class PathUtils
    {
        public static string ReplaceFileNameInvalidChars(string fileName, char replacement)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, replacement);
            }
            return fileName;
        }
    }
}
