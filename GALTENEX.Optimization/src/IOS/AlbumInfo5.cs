/*
 * Extends the base album record with a raw byte-array identifier and a key photo id. The string
 * form of the identifier is not stored; PhotoDao.ConvertUid rebuilds it on each read of Uid.
 */
namespace GALTENEX.Optimization.IOS
{
    public class AlbumInfo5 : AlbumInfo
    {
        public enum AlbumKindTypes
        {
            kLibAlbumKindType = 1550
        }

        private byte[] uid;
        private int keyPhoto;
        /// <summary>
        /// The constructor does not set this field; its kind argument goes to the base class
        /// instead, so this stays 0 until assigned.
        /// </summary>
        public int kind;

        public AlbumInfo5(int id, AlbumCategory albumType,AlbumKind kind, string title, int photoCount, int keyPhoto, byte[] uid)
            : base(id, albumType, kind, title, photoCount)
        {
            this.uid = uid;
            this.keyPhoto = keyPhoto;
        }

        public byte[] UidData { get { return uid; } }
        public string Uid { get { return PhotoDao.ConvertUid(uid); } }
        public int KeyPhoto { get { return keyPhoto; } }
    }
}
