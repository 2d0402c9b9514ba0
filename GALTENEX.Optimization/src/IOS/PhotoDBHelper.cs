/*
 * Holds photo-side data types: a rectangle helper for thumbnail fitting and cropping, album and
 * photo info holders, a photo list searched by id, and a Photo wrapper that copies an info object
 * into a mutable record. Photo also defines async tasks that read thumbnail or original data
 * through the photo database reached via photo, list and owning manager, so a Photo needs its list
 * for those tasks to work. The remaining structs serialize a thumbnail index: a run of fixed-size
 * nodes followed by a fixed-size trailer, with every int's four bytes reversed from in-memory
 * order. Parsing starts at the trailer, whose self offset locates the first node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALTENEX.Optimization.Tasks;
using System.Data.SQLite;
using System.Drawing;
using System.Runtime.InteropServices;
using ZALRELIN.Device;

namespace GALTENEX.Optimization.IOS
{
    #region PhotoDBHelper
    /// <summary>
    /// Stateless rectangle math used when placing a source image into a thumbnail area.
    /// </summary>
    internal static class PhotoDBHelper
    {
        /// <summary>
        /// Fit shrinks targetRect to the source's aspect ratio, centred inside the original target;
        /// Adjust shrinks sourceRect to the target's aspect ratio, centred in the source. Any other
        /// mode changes neither rectangle. Widths and heights must be nonzero for the ratios to be
        /// finite.
        /// </summary>
        public static void CalcClipRect(ref Rectangle sourceRect, ref Rectangle targetRect, ThumbSizeMode sizeMode)
        {
            // Compares height/width ratios: a source taller in proportion than the target is
            // bounded by target height, otherwise by target width.
            if (sizeMode == ThumbSizeMode.Fit)
            {
                Rectangle rect;
                double ratio = (double)sourceRect.Height / (double)sourceRect.Width;
                if (ratio > (double)targetRect.Height / (double)targetRect.Width)
                {
                    // Source is relatively taller, so it is scaled to the full target height and
                    // the leftover width is split evenly on both sides.
                    ratio = (double)targetRect.Height / (double)sourceRect.Height;
                    int width = (int)(sourceRect.Width * ratio);
                    rect = new Rectangle(targetRect.X + (targetRect.Width - width) / 2, targetRect.Y, width, targetRect.Height);
                }
                else
                {
                    // Example: source 400x300 into target 100x100 at (0,0): 0.75 is not above 1,
                    // scale 100/400=0.25, height 75, so the result is (0, 12, 100, 75).
                    ratio = (double)targetRect.Width / (double)sourceRect.Width;
                    int height = (int)(sourceRect.Height * ratio);
                    rect = new Rectangle(targetRect.X, targetRect.Y + (targetRect.Height - height) / 2, targetRect.Width, height);
                }
                // Only targetRect is replaced in Fit mode; sourceRect is left as passed.
                targetRect = rect;
            }
            else if (sizeMode == ThumbSizeMode.Adjust)
            {
                // Adjust crops the source instead of shrinking the target, so the whole target
                // area is filled.
                Rectangle rect;
                double targetRatio = (double)targetRect.Height / (double)targetRect.Width;
                // A source relatively taller than the target keeps its width and loses height;
                // otherwise it keeps its height and loses width.
                if ((double)sourceRect.Height / (double)sourceRect.Width > targetRatio)
                {
                    // The offset is computed from the source's height alone, with sourceRect.X
                    // kept as is.
                    int height = (int)(sourceRect.Width * targetRatio);
                    rect = new Rectangle(sourceRect.X, (sourceRect.Height - height) / 2, sourceRect.Width, height);
                }
                else
                {
                    // Example: source 400x300 at (0,0), target 100x100: targetRatio 1, width
                    // 300/1=300, so the crop is (50, 0, 300, 300).
                    int width = (int)(sourceRect.Height / targetRatio);
                    rect = new Rectangle((sourceRect.Width - width) / 2, sourceRect.Y, width, sourceRect.Height);
                }
                // Only sourceRect is replaced in Adjust mode; targetRect is left as passed.
                sourceRect = rect;
            }
        }
    }
    #endregion

    #region Album
    /// <summary>
    /// Album description with a fixed id, category, kind and count; only the title can be changed
    /// after construction.
    /// </summary>
    public class AlbumInfo : IAlbumInfo
    {
        private int id;
        private AlbumCategory category;
        private AlbumKind kind;
        private string title;
        private int photoCount;

        public AlbumInfo(int id, AlbumCategory albumtype,AlbumKind kind, string title, int photoCount)
        {
            this.id = id;
            this.title = title;
            this.category = albumtype;
            this.photoCount = photoCount;
            this.kind = kind;
        }

        public int Id
        {
            get { return id; }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                this.title = value;
            }
        }

        public int PhotoCount
        {
            get { return photoCount; }
        }

        public AlbumCategory Category
        {
            get { return this.category; }
        }

        public AlbumKind Kind
        {
            get { return this.kind; }
        }
    }
    #endregion

    #region PhotoInfo
    /// <summary>
    /// Snapshot of one media item's fields, read-only after construction; Photo.Assign copies it
    /// into a record.
    /// </summary>
    public class PhotoInfo : IPhotoInfo
    {
        private int id;
        private string title;
        private string path;
        private DateTime createTime;
        private PhotoType type;
        private long size;
        private double duration;
        private MediaCategoryType category;
        private DateTime modifyTime;
        private string uid;

        public PhotoInfo(int id, string title, string path, MediaCategoryType category, DateTime createTime, PhotoType type, long size, double duration, DateTime modifyTime, string uid)
        {
            this.id = id;
            this.title = title;
            this.path = path;
            this.createTime = createTime;
            this.type = type;
            this.size = size;
            this.category = category;
            this.duration = duration;
            this.modifyTime = modifyTime;
            this.uid = uid;
        }

        public int Id { get { return id; } }

        public string Title { get { return title; } }

        public string Path { get { return path; } }

        public MediaCategoryType Category { get { return category; } }

        public DateTime CreateTime { get { return createTime; } }

        public PhotoType Type { get { return type; } }

        public long Size { get { return size; } }

        public double Duration { get { return duration; } }

        public DateTime ModifyTime { get { return modifyTime; } }

        public string UID { get { return uid; } }
    }
    #endregion

    #region PhotoList
    /// <summary>
    /// List of photos tied to the manager that owns them, giving Photo tasks a path to the photo
    /// database.
    /// </summary>
    public class PhotoList : List<IPhoto>, IPhotoList
    {
        private IOSClearUpManager owner;

        public PhotoList(IOSClearUpManager owner)
        {
            this.owner = owner;
        }

        internal IOSClearUpManager Parent
        {
            get
            {
                return this.owner;
            }
        }

        /// <summary>
        /// Linear search using object.Equals, so a match needs the same boxed type as Photo's int
        /// Id: a boxed int 5 matches, a boxed long 5 does not. Returns null when nothing matches.
        /// </summary>
        public IPhoto Find(object id)
        {
            foreach (IPhoto photo in this)
            {
                if (object.Equals(photo.Id, id))
                    return photo;
            }
            return null;
        }
    }
    #endregion

    #region Photo
    /// <summary>
    /// Mutable photo entry whose values live in a PhotoRecord; the info object it was built from is
    /// kept for later lookup.
    /// </summary>
    public class Photo : IPhoto
    {
        private PhotoRecord record;
        private PhotoList photoList;
        private IPhotoInfo oldPhoto;

        /// <summary>
        /// The list must be set before Assign so Parent is available to the async tasks.
        /// </summary>
        public Photo(IPhotoInfo photoInfo, PhotoList photoList)
        {
            this.photoList = photoList;
            this.record = new PhotoRecord();
            this.Assign(photoInfo);
        }

        /// <summary>
        /// Builds an empty entry with no list, so Parent stays null until code elsewhere sets it.
        /// </summary>
        public Photo()
        {
            this.record = new PhotoRecord();
        }

        /// <summary>
        /// Copies every field from the info object into the record and remembers the object as
        /// SrcPhotoObject.
        /// </summary>
        internal void Assign(IPhotoInfo photoInfo)
        {
            this.record.id = photoInfo.Id;
            this.record.addedTime = photoInfo.CreateTime;
            // GetExtension returns null for a null path, so this call needs a non-null Path;
            // "photo.jpg" gives "jpg".
            this.record.extension = System.IO.Path.GetExtension(photoInfo.Path).TrimStart(new char[] { '.' });
            this.record.name = photoInfo.Title;
            this.record.filename = System.IO.Path.GetFileName(photoInfo.Path);
            this.record.type = photoInfo.Category;
            // An empty or null path leaves any path already in the record unchanged.
            if(!string.IsNullOrEmpty(photoInfo.Path))
            this.record.path = photoInfo.Path;
            this.record.photoType = photoInfo.Type;
            this.record.filesize = photoInfo.Size;
            this.record.duration = photoInfo.Duration;
            this.record.modifiedTime = photoInfo.ModifyTime;
            this.record.uid = photoInfo.UID;
            this.oldPhoto = photoInfo;
        }

        /// <summary>
        /// Replaces only the id; every other record field keeps its value.
        /// </summary>
        internal void Assign(int id)
        {
            this.record.id = id;
        }

        public ISEAsyncTask GetThumbnail(System.IO.Stream stream, Size resolution, SESyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public ISEAsyncTask Read(System.IO.Stream destStream, SESyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public ISEAsyncTask Read(string destPath, SESyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #region IPhoto Members

        /// <summary>
        /// Explicit interface member returns the int id boxed, which is what PhotoList.Find
        /// compares against.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get { return Id; }
        }

        public int Id
        {
            get { return this.record.id; }
        }

        public string Title
        {
            get
            {
                return this.record.name;
            }
            set
            {
                this.record.name = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.record.filename;
            }
            set
            {
                this.record.filename = value;
            }
        }

        public string Extension
        {
            get
            {
                return this.record.extension;
            }
        }

        public string Path
        {
            get
            {
                return this.record.path;
            }
            set
            {
                this.record.path = value;
            }
        }

        public long Size
        {
            get
            {
                return this.record.filesize;
            }
        }

        public System.DateTime AddedTime
        {
            get
            {
                return this.record.addedTime;
            }
        }

        public System.DateTime ModifiedTime
        {
            get
            {
                return this.record.modifiedTime;
            }
        }

        public PhotoOrientation Orientation
        {
            get
            {
                return this.record.orientation;
            }
        }

        public PhotoType PhotoType
        {
            get
            {
                return this.record.photoType;
            }
            set
            {
                this.record.photoType = value;
            }
        }

        public string MimeType
        {
            get
            {
                return this.record.mimetype;
            }
        }

        public MediaCategoryType Category
        {
            get { return this.record.type; }
        }

        public double Duration
        {
            get { return this.record.duration; }
        }

        public PhotoList Parent
        {
            get { return photoList; }
        }

        /// <summary>
        /// Every Photo reports CanModify, regardless of its record.
        /// </summary>
        public MediaAttributes Attributes
        {
            get
            {
                return MediaAttributes.CanModify;
            }
        }
        #endregion

        /// <summary>
        /// The info object passed to the last Assign(IPhotoInfo) call, or null if only the
        /// parameterless constructor and Assign(int) ran.
        /// </summary>
        internal IPhotoInfo SrcPhotoObject
        {
            get
            {
                return this.oldPhoto;
            }
        }

        /// <summary>
        /// Field bag behind Photo's properties; orientation and mimetype are not set by Assign, so
        /// they keep their defaults.
        /// </summary>
        public class PhotoRecord : DataRecord
        {
            public int id;
            public string name;
            public string filename;
            public string extension;
            public string path;
            public long filesize;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public PhotoOrientation orientation;
            public string mimetype;
            /// <summary>
            /// Category defaults to Lib until Assign copies the info object's category.
            /// </summary>
            public MediaCategoryType type = MediaCategoryType.Lib;
            public PhotoType photoType;
            public double duration;
            public string uid;
        }

        #region Async tasks
        /// <summary>
        /// Task that asks the photo database to write a thumbnail of the given resolution into the
        /// caller's stream.
        /// </summary>
        private class ThumbGetAsyncTask : SEAsyncExecuteTask
        {
            Stream stream;
            Size resolution;
            Photo photo;
            public ThumbGetAsyncTask(Photo photo, Stream stream, Size resolution, SESyncCompletedHandler completed, object userState)
                : base(photo, userState, completed)
            {
                this.photo = photo;
                this.stream = stream;
                this.resolution = resolution;
            }
            /// <summary>
            /// SyncResult is set to Success before the database call, and the task passes itself as
            /// the last argument; note the call takes height before width.
            /// </summary>
            protected override void OnExecute()
            {
                SyncResult = SESyncResult.Success;
                (photo.Parent.Parent.photoDB as IPhotoDB).ReadPhotoThumbData(photo.Id, stream, resolution.Height, resolution.Width, this);
            }
        }
            #endregion

        #region FileGetAsyncTask
            /// <summary>
            /// Task that copies a photo's original data either into a caller stream or into a new
            /// file at fileName.
            /// </summary>
            private class FileGetAsyncTask : SEAsyncExecuteTask
            {
                Stream stream;
                string fileName;
                Photo photo;
                System.IO.FileStream destStream;

                public FileGetAsyncTask(Photo photo, Stream stream, SESyncCompletedHandler completed, object userState)
                    : base(photo, userState, completed)
                {
                    this.photo = photo;
                    this.stream = stream;
                }

                public FileGetAsyncTask(Photo photo, string fileName, SESyncCompletedHandler completed, object userState)
                    : base(photo, userState, completed)
                {
                    this.photo = photo;
                    this.fileName = fileName;
                }

                /// <summary>
                /// Reaches the database through photo, list and manager, so the photo must have
                /// been built with a list.
                /// </summary>
                protected override void OnExecute()
                {
                    SyncResult = SESyncResult.Success;
                    IPhotoDB db = photo.Parent.Parent.photoDB as IPhotoDB;
                    // The file branch is taken only when a name was given and no stream was;
                    // otherwise the caller's stream is written to.
                    if (!string.IsNullOrEmpty(fileName) && stream == null)
                    {
                        // FileMode.Create truncates an existing file; FileShare.Read lets others
                        // read it while it is written.
                        destStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                        db.ReadSrcPhotoData(photo.Id, destStream, this);
                    }
                    else
                    {
                        db.ReadSrcPhotoData(photo.Id, stream, this);
                    }
                }

                /// <summary>
                /// Closes the file this task opened, leaving caller-supplied streams open.
                /// </summary>
                protected override void OnComplete(EventArgs e)
                {
                    // Disposed before the base completion runs, so the file is closed by then.
                    if (destStream != null) destStream.Dispose();
                    base.OnComplete(e);
                }
            }
        #endregion
    }
    #endregion

    #region ThumbInfo
    /// <summary>
    /// Whole thumbnail index: node array plus trailer; mutating members must be called on the
    /// variable itself, since this is a struct and copies don't share thumbEx.
    /// </summary>
    struct ThumbsInfo
    {
        public ThumbNode[] ThumbNodes;
        public ThumbsInfoEx thumbEx;

        /// <summary>
        /// Creates nodeCount zeroed nodes and a trailer recording that count.
        /// </summary>
        public ThumbsInfo(int nodeCount)
        {
            ThumbNodes = new ThumbNode[nodeCount];
            thumbEx = new ThumbsInfoEx(nodeCount);
        }

        /// <summary>
        /// These write-only setters change the embedded trailer in place.
        /// </summary>
        public int FileSize
        {
            set
            {
                thumbEx.FileSize = value;
            }
        }

        public int Offset
        {
            set
            {
                thumbEx.SelfOffset = value;
            }
        }

        /// <summary>
        /// Serializes into memory in the same layout WriteToStream produces.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                WriteToStream(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Layout is nodes in array order, then the trailer, with no header or padding between
        /// them.
        /// </summary>
        public void WriteToStream(System.IO.Stream destStream)
        {
            foreach (ThumbNode node in ThumbNodes)
            {
                byte[] nodeBuf = node.ToByteArray();
                destStream.Write(nodeBuf, 0, nodeBuf.Length);
            }
            byte[] bytes = thumbEx.ToByteArray();
            destStream.Write(bytes, 0, bytes.Length); 
        }

        /// <summary>
        /// Reads the trailer from the last bytes of the stream, then nodes from the trailer's
        /// SelfOffset until only trailer-sized bytes remain; the stream must be seekable.
        /// </summary>
        public void Parse(System.IO.Stream stream)
        {
            int thumbsInfoExSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ThumbsInfoEx));
            // Trailer size is 13 ints, 52 bytes, so the read starts 52 bytes before the end.
            stream.Seek(-thumbsInfoExSize, System.IO.SeekOrigin.End);
            this.thumbEx = ThumbsInfoEx.Parse(stream);
            // SelfOffset is an absolute position from the start of the stream.
            stream.Seek(this.thumbEx.SelfOffset, System.IO.SeekOrigin.Begin);
            List<ThumbNode> list = new List<ThumbNode>();
            ThumbNode node;
            // The body runs before the test, so at least one node is read; the loop stops once 52
            // or fewer bytes remain after the position.
            do
            {
                node = new ThumbNode();
                node = ThumbNode.Parse(stream);
                list.Add(node);
            }while (stream.Length - stream.Position > thumbsInfoExSize);
            this.ThumbNodes = list.ToArray();
        }

        /// <summary>
        /// Serialized length: 12 bytes per node plus 52 for the trailer, e.g. 3 nodes give
        /// 36+52=88.
        /// </summary>
        public int Size
        {
            get
            {
                return Marshal.SizeOf(typeof(ThumbNode)) * ThumbNodes.Length + Marshal.SizeOf(typeof(ThumbsInfoEx));
            }
        }

        /// <summary>
        /// Copies the first Marshal.SizeOf(type) bytes of bff into unmanaged memory and marshals
        /// them into a new instance; bff must be at least that long.
        /// </summary>
        public static object BytesToObject(byte[] bff, Type type)
        {
            object obj = null;
            IntPtr sPointer = IntPtr.Zero;
            int length = Marshal.SizeOf(type);
            try
            {
                sPointer = Marshal.AllocCoTaskMem(length);
                // Bytes beyond the structure size are ignored.
                Marshal.Copy(bff, 0, sPointer, length);
                obj = Marshal.PtrToStructure(sPointer, type);
            }
            finally
            {
                if (sPointer != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(sPointer);
            }
            return obj;
        }

        /// <summary>
        /// Reverse of BytesToObject: marshals a structure into unmanaged memory and copies it out
        /// as a byte array of its marshalled size.
        /// </summary>
        public static byte[] ObjectToBytes(object value)
        {
            IntPtr buffer = IntPtr.Zero;
            byte[] bytes = null;
            int size = System.Runtime.InteropServices.Marshal.SizeOf(value);
            try
            {
                buffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(size);
                System.Runtime.InteropServices.Marshal.StructureToPtr(value, buffer, true);
                bytes = new byte[size];
                System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(buffer);
            }
            return bytes;
        }
    }
    #endregion

    #region ThumbNode
    /// <summary>
    /// One index entry of three ints, 12 bytes marshalled.
    /// </summary>
    struct ThumbNode
    {
        public int id;
        public int offset;
        public int size;

        /// <summary>
        /// Copies the struct's memory and reverses each 4-byte group, so each int is stored with
        /// its bytes reversed relative to memory; on a little-endian host that is big-endian.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] result = new byte[Marshal.SizeOf(typeof(ThumbNode))];
            // Pins a boxed copy of this struct so its address stays fixed while being copied.
            GCHandle gch = GCHandle.Alloc(this, GCHandleType.Pinned);
            try
            {
                System.Runtime.InteropServices.Marshal.Copy(gch.AddrOfPinnedObject(), result, 0, result.Length);
                // Every field is a 4-byte int, so swapping bytes 0↔3 and 1↔2 in each group flips
                // each field's byte order without crossing fields.
                for (int i = 0; i < result.Length / 4; i++)
                {
                    int ptr = i * 4;
                    byte exch = result[ptr];
                    result[ptr] = result[ptr + 3];
                    result[ptr + 3] = exch;
                    exch = result[ptr + 1];
                    result[ptr + 1] = result[ptr + 2];
                    result[ptr + 2] = exch;
                }
                return result;
            }
            finally
            {
                gch.Free();
            }
        }

        /// <summary>
        /// Reads 12 bytes from the current position, undoes the byte reversal, then marshals them
        /// into a node.
        /// </summary>
        public static ThumbNode Parse(Stream stream)
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(ThumbNode))];
            stream.Read(bytes, 0, bytes.Length);

            for (int i = 0; i < bytes.Length / 4; i++)
            {
                int ptr = i * 4;
                byte exch = bytes[ptr];
                bytes[ptr] = bytes[ptr + 3];
                bytes[ptr + 3] = exch;
                exch = bytes[ptr + 1];
                bytes[ptr + 1] = bytes[ptr + 2];
                bytes[ptr + 2] = exch;
            }
            // Advances the stream by one node, which ThumbsInfo.Parse relies on to walk the node
            // list.
            return (ThumbNode)ThumbsInfo.BytesToObject(bytes, typeof(ThumbNode));
        }
    }
    #endregion

    #region ThumbsInfoEx
    /// <summary>
    /// Trailer of 13 ints written after the nodes; only count, SelfOffset and FileSize vary, the
    /// other fields hold fixed values set by the constructor.
    /// </summary>
    struct ThumbsInfoEx
    {
        public readonly int Unknown_00_00000000;
        public readonly int Unknown_01_00000020;
        public readonly int Unknown_03_00000000;
        private int count;
        public readonly int Unknown_05_0000000c;
        public int SelfOffset;
        public readonly int Unknown_06_00000000;
        public readonly int Unknown_07_00000000;
        public readonly int Unknown_08_00000000;
        public readonly int Unknown_09_00000069;
        public int FileSize;
        public readonly int Unknown_0a_00000002;
        public readonly int Unknown_0b_696d7468;

        /// <summary>
        /// A struct constructor must assign every field, so the fixed values are all set here
        /// alongside the count.
        /// </summary>
        public ThumbsInfoEx(int Count)
        {
            this.Unknown_00_00000000 = 0;
            this.Unknown_01_00000020 = 32;
            this.Unknown_03_00000000 = 0;
            this.count = Count;
            this.Unknown_05_0000000c = 12;
            this.SelfOffset = 0;
            this.Unknown_06_00000000 = 0;
            this.Unknown_07_00000000 = 0;
            this.Unknown_08_00000000 = 0;
            this.Unknown_09_00000069 = 105;
            this.FileSize = 0;
            this.Unknown_0a_00000002 = 2;
            this.Unknown_0b_696d7468 = 1768780904;
        }

        /// <summary>
        /// Same byte reversal as ThumbNode.ToByteArray, applied to all 13 ints, giving 52 bytes.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] result = new byte[Marshal.SizeOf(typeof(ThumbsInfoEx))];
            GCHandle gch = GCHandle.Alloc(this, GCHandleType.Pinned);
            try
            {
                System.Runtime.InteropServices.Marshal.Copy(gch.AddrOfPinnedObject(), result, 0, result.Length);
                for (int i = 0; i < result.Length / 4; i++)
                {
                    int ptr = i * 4;
                    byte exch = result[ptr];
                    result[ptr] = result[ptr + 3];
                    result[ptr + 3] = exch;
                    exch = result[ptr + 1];
                    result[ptr + 1] = result[ptr + 2];
                    result[ptr + 2] = exch;
                }
                return result;
            }
            finally
            {
                gch.Free();
            }
        }

        /// <summary>
        /// Reads 52 bytes at the current position and reverses each int's bytes back before
        /// marshalling.
        /// </summary>
        public static ThumbsInfoEx Parse(Stream stream)
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(ThumbsInfoEx))];
            stream.Read(bytes, 0, bytes.Length);

            for (int i = 0; i < bytes.Length / 4; i++)
            {
                int ptr = i * 4;
                byte exch = bytes[ptr];
                bytes[ptr] = bytes[ptr + 3];
                bytes[ptr + 3] = exch;
                exch = bytes[ptr + 1];
                bytes[ptr + 1] = bytes[ptr + 2];
                bytes[ptr + 2] = exch;
            }
            // Readonly fields are filled from the stream here, so parsed values can differ from
            // the constructor's constants.
            return (ThumbsInfoEx)ThumbsInfo.BytesToObject(bytes, typeof(ThumbsInfoEx));
        }
    }
    #endregion
}
