/*
 * Builds a cache file name from an image URL and creates download tasks that save under that name.
 * The name joins the unescaped last path segment of the URL with the URL's hash code. Two URLs
 * that end in the same file name therefore usually get different cache files. Get sends the
 * request through the shared DownloadServices.Instance task collection, while the constructor
 * builds a task through the base class from the same derived name. A null, empty or unparsable URL
 * yields an empty name.
 */
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Common;
using System;

namespace ZALRELIN.Tasks.Download
{
    public class DownloadImageFileTask : DownloadFileTask
    {
        public DownloadImageFileTask(
            string folder,
            string imageUrl,
            DownloadFileExistBehavior existBehavior,
            object userState) : base(folder, GetImageCacheFileName(imageUrl), imageUrl, string.Empty, existBehavior, userState)
        { }

        public static IDownloadFileTask Get(string folder,
             string imageUrl,
             DownloadFileExistBehavior existBehavior,
             object userState)
        {
           // Passes the same arguments the constructor gives its base, including string.Empty in
           // the fourth position.
           return DownloadServices.Instance.Tasks.Add(folder, GetImageCacheFileName(imageUrl), imageUrl,string.Empty,  existBehavior, userState);
        }

        #region Cache Image

        public static string GetImageCacheFileName(string imageUrl)
        {
            if (!string.IsNullOrEmpty(imageUrl))
            {
                try
                {
                    string originFileName;

                    // A relative or malformed string makes new Uri throw, and the catch below
                    // turns that into an empty name.
                    Uri sourceUri = new Uri(imageUrl);
                    if (sourceUri.Segments.Length > 0)
                    {
                        originFileName = System.Uri.UnescapeDataString(sourceUri.Segments[sourceUri.Segments.Length - 1]);
                    }
                    else
                    {
                        originFileName = sourceUri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                    }

                    // "a b.png" gives "png". A name with no extension gives "", which leaves a
                    // trailing dot in the result.
                    string fileExtension = Path.GetExtension(originFileName).TrimStart(new char[] { '.' });

                    string originName = Path.GetFileNameWithoutExtension(originFileName);
                    // The cast keeps the hash non-negative, so a hash of -1 is written as
                    // 4294967295. The result looks like "a b_4294967295.png".
                    return string.Format("{0}_{1}.{2}",
                        originName,
                        ((uint)imageUrl.GetHashCode()).ToString(),
                        fileExtension);
                }
                catch (Exception)
                {
                }
            }

            // This is reached for a null or empty URL and for any exception thrown above.
            return string.Empty;
        }

        public static string GetImageCacheFilePath(string imageUrl, string cachePath)
        {
           
            // If the name is empty, Path.Combine returns cachePath unchanged.
            return Path.Combine(cachePath, GetImageCacheFileName(imageUrl));
        }

        #endregion
    }
}
