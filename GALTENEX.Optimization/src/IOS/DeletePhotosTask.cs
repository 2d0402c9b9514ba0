/*
 * Deletes a chosen set of photos from the device as one background task inside a single
 * photo-database write session. For each photo it finds the database id, taking the id on the
 * photo or looking it up by file name and folder. If no id is found, it deletes only the file.
 * Otherwise it deletes the database record and the photo's thumbnail folder. Processing stops at
 * the first record deletion that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALTENEX.Optimization.Tasks;
using GALTENEX.Optimization;
using System.IO;
using System.Collections;

namespace GALTENEX.Optimization.IOS
{
    internal class DeletePhotosTask : SEAsyncExecuteTask
    {
        IOSClearUpManager manager;
        ICollection photoList;

        public DeletePhotosTask(IOSClearUpManager manager, ICollection photoList, SESyncCompletedHandler completed, object userState)
            : base(manager, userState, completed)
        {
            this.manager = manager;
            this.photoList = photoList;
        }

        protected override void OnExecute()
        {
            SyncResult = SESyncResult.Success;
            // A null or empty list fails at once. Because || short-circuits, BeginWrite is not
            // tried and no session is opened in that case.
            if (this.photoList == null || this.photoList.Count == 0 || !manager.photoDB.BeginWrite(true))
            {
                this.syncResult = SESyncResult.Failed;
                FireComplete();
                return;
            }

            // The step count is the photo count plus one, so 3 photos give 4 steps. DeletePhoto
            // receives this progress object.
            SEStepsNewProgress progress = new SEStepsNewProgress(this, photoList.Count + 1);
            List<string> delPics = new List<string>();
            string QueryFileName = string.Empty;
            int id = 0;

            // Each photo's thumbnails sit in a folder under this path, named by the photo's
            // relative path.
            string thumPath = Path.Combine(manager.DevManger.BaseDevice.PhotoLibraryPath, "PhotoData/Thumbnails/V2");
            try
            {
                //逐个选择删除
                foreach (IPhoto photo in this.photoList)
                {
                    string path = photo.Path;
                    string folderPath = string.Empty;
                    SyncResult = SESyncResult.Success;

                    string startStr = "Media/";
                    if (photo.Path.StartsWith(startStr))
                    {
                        // For example, "Media/DCIM/100APPLE/IMG_0001.JPG" becomes
                        // "DCIM/100APPLE/IMG_0001.JPG", and the rest of the loop uses this
                        // relative form.
                        path = photo.Path.Substring(startStr.Length);
                    }

                    // An id of zero or less means the photo carries no database id, so one is
                    // looked up. For DCIM/100APPLE/IMG_0001.JPG the query is file IMG_0001.JPG in
                    // folder DCIM/100APPLE. Backslashes produced by Path.GetDirectoryName are
                    // turned back into forward slashes.
                    if ((int)photo.Id <= 0)
                    {
                        QueryFileName = Path.GetFileName(path);
                        folderPath = Path.GetDirectoryName(path).Replace("\\", "/");
                        id = manager.photoDB.GetPhotoId(QueryFileName, folderPath);
                    }
                    else
                    {
                        id = (int)photo.Id;
                    }

                    // No matching record was found, so only the file is removed from the device
                    // file system.
                    if (id <= 0)
                    {
                        manager.DevManger.BaseDevice.FileSystem.DeleteFile(path, false);
                    }
                    else
                    {
                        //DB delete
                        if (!manager.photoDB.DeletePhoto(id,progress))
                        {
                            this.syncResult = SESyncResult.Failed;
                            // Breaking with syncResult set to Failed makes the check before
                            // EndWrite fail, so the remaining photos are not processed.
                            break;
                        }

                        SyncResult = SESyncResult.Success;
                        if (!string.IsNullOrEmpty(path))
                        {
                            string realPath = path.Replace("\\", "/");
                            string fullThumPath = Path.Combine(thumPath, realPath);

                            // The thumbnail folder and everything in it is removed only if it
                            // exists.
                            if (Directory.Exists(fullThumPath))
                            {
                                Directory.Delete(fullThumPath, true);
                            }
                        }


                    }
                    // Paths are recorded without the "Media/" prefix, whether the database record
                    // or only the file was deleted.
                    delPics.Add(path);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "DeletePhotos");
                SyncResult = SESyncResult.Failed;
            }

            // EndWrite commits with the collected paths only on this path, and its return value
            // sets the final result.
            if (this.syncResult == SESyncResult.Success)
            {
                if (manager.photoDB.EndWrite(true, delPics.ToArray()))
                {
                    this.syncResult = SESyncResult.Success;
                }
                else
                {
                    this.syncResult = SESyncResult.Failed;
                }
            }

            OnProgress(100);
            FireComplete();
        }
    }
}
