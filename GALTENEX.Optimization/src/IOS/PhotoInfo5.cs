/*
 * Adds a raw byte-array identifier to the base photo record. The constructor passes the string
 * form from PhotoDao.ConvertUid to the base class, and Uid recomputes it on each read.
 */
using System;

namespace GALTENEX.Optimization.IOS
{
    public class PhotoInfo5 : PhotoInfo
    {
        private byte[] uid;
        /// <summary>
        /// The constructor does not set this field, so it stays 0 until assigned.
        /// </summary>
        public int thumbnailindex;

        public PhotoInfo5(int id, string title, string path, byte[] uid, MediaCategoryType category, DateTime createTime, PhotoType type, long size, double duration, DateTime modifydate)
            : base(id, title, path, category, createTime, type, size, duration, modifydate, PhotoDao.ConvertUid(uid))
        {
            this.uid = uid;
        }

        public byte[] UidData { get { return uid; } }

        public string Uid { get { return PhotoDao.ConvertUid(uid); } }
    }
}
