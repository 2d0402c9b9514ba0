/*
 * Declares the records exchanged with native code for device details, media tracks and playlists.
 * DevInfo keeps its text in fixed-length inline buffers followed by three 64-bit filesystem
 * counters, and exposes a shared all-default value through Empty. MEIDA is a block of numeric
 * track metadata that iTunesDB_Track embeds by value next to BSTR-marshaled strings, while
 * MEDIA_PLAYLIST pairs numeric playlist fields with a single BSTR name. Both structs declare a
 * constructor whose Int32 argument is never read; calling it just sets every field to zero, or the
 * name to string.Empty.
 */
using System;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.COM
{
    /// <summary>
    /// With no StructLayout attribute the struct uses sequential layout and the default ANSI
    /// character set, so field order and each SizeConst fix the native offsets; resizing or
    /// reordering a field shifts everything after it.
    /// </summary>
    public struct DevInfo
    {
    
        /// <summary>
        /// Each buffer holds 46 * 4 = 184 characters including the terminator, so the nineteen
        /// buffers before FSFreeBytes take 3496 positions, and a longer managed string is cut to
        /// 183 characters when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szDeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szProductType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szDeviceClass;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szWiFiAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szUniqueDeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szSIMStatus;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szRegionInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szProductVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szProtocolVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szFirmwareVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szBuildVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szPhoneNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szModelNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szBluetoothAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szBasebandVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szDeviceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46 * 4)]
        public String szDeviceIMEI;
        /// <summary>
        /// With ANSI characters these counters start at offset 3496, already a multiple of 8, so no
        /// padding precedes them.
        /// </summary>
        public UInt64 FSFreeBytes;
        public UInt64 FSTotalBytes;
        public UInt64 FSBlockSize;
        /// <summary>
        /// Only 4 characters wide, so at most three characters plus the terminator survive
        /// marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public String szPath;

        /// <summary>
        /// Built by new DevInfo(), so every string field is null rather than empty and every
        /// counter is zero.
        /// </summary>
        private static DevInfo empty;

        static DevInfo()
        {
            empty = new DevInfo();
        }

        /// <summary>
        /// DevInfo is a struct, so this returns a copy and callers cannot alter the shared value
        /// through it.
        /// </summary>
        public static DevInfo Empty
        {
            get { return DevInfo.empty; }
        }
    }

    /// <summary>
    /// Fields step down from 64-bit to 8-bit so natural alignment needs no padding: fourteen 64-bit
    /// fields end at offset 112, sixteen 32-bit fields at 176, BPM and the two byte flags fill 176
    /// to 180, and Volume closes the 184-byte record.
    /// </summary>
    public struct MEIDA
    {
        public Int64 pid;
        public UInt64 Nodesize;
        public UInt64 TotalSize;

        public Int64 id;
        public UInt64 Filetype;
        public UInt64 addtime;
        public UInt64 modifytime;
        public UInt64 filesize;
        public UInt64 length;
        public UInt64 codingtype;
        public UInt64 MeidaType;

        public UInt64 TrackNumber;
        public UInt64 TotalTracks;

        public UInt64 ReleaseData;
        public UInt32 SeasonNumber;
        public UInt32 playCount;

        public UInt32 sampleRate;
        public UInt32 bitrate;
        public UInt32 ArtworkCount;
        public Int32 MovieFileFlag;

        public UInt32 year;
        public UInt32 Purchased;
        public UInt32 StartRating;
        public UInt32 Skipcount;
        public UInt32 DiscNumber;
        public UInt32 TotalDisc;
        public UInt32 EpisodeNumber;
        public UInt32 AlbumStars;
        public UInt32 LastPlayedTime;
        public UInt32 LastSkipped;
        public Int16 BPM;
        public Byte Skip_when_shuffling;
        public Byte Remember_playback_position;
        public Int32 Volume;

        /// <summary>
        /// The argument is ignored; a struct constructor must assign every field, and each gets
        /// zero here, matching default(MEIDA).
        /// </summary>
        public MEIDA(Int32 value)
        {
            length = 0;
            TotalTracks = 0;
            ReleaseData = 0;
            TrackNumber = 0;
            ArtworkCount = 0;
            MovieFileFlag = 0;

            this.pid = 0;
            Nodesize = 0;
            TotalSize = 0;
            id = 0;
            Filetype = 0;
            addtime = 0;
            modifytime = 0;
            filesize = 0;
            codingtype = 0;
            MeidaType = 0;
            SeasonNumber = 0;
            playCount = 0;
            sampleRate = 0;
            bitrate = 0;

            year = 0;
            Purchased = 0;
            StartRating = 0;
            Skipcount = 0;
            DiscNumber = 0;
            TotalDisc = 0;
            EpisodeNumber = 0;
            AlbumStars = 0;
            LastPlayedTime = 0;
            LastSkipped = 0;
            BPM = 0;
            Skip_when_shuffling = 0;
            Remember_playback_position = 0;
            Volume = 0;
        }

    }

    /// <summary>
    /// Being a class, a track is shared by reference, while its embedded MEIDA is copied by value
    /// whenever it is read out of the field.
    /// </summary>
    public class iTunesDB_Track/*歌曲*/
    {
        public MEIDA ituensdb_track;
        [MarshalAs(UnmanagedType.BStr)]
        public string title;
        [MarshalAs(UnmanagedType.BStr)]
        public string path;
        [MarshalAs(UnmanagedType.BStr)]
        public string album;
        [MarshalAs(UnmanagedType.BStr)]
        public string artist;
        [MarshalAs(UnmanagedType.BStr)]
        public string genre;
        [MarshalAs(UnmanagedType.BStr)]
        public string kind;
        [MarshalAs(UnmanagedType.BStr)]
        public string description;
        [MarshalAs(UnmanagedType.BStr)]
        public string composer;
        [MarshalAs(UnmanagedType.BStr)]
        public string EpisodeID;        
        [MarshalAs(UnmanagedType.BStr)]
        public string EpisodeShow;
        [MarshalAs(UnmanagedType.BStr)]
        public string albumartist;
        [MarshalAs(UnmanagedType.BStr)]
        public string comments;
        [MarshalAs(UnmanagedType.BStr)]
        public string category;
        [MarshalAs(UnmanagedType.BStr)]
        public string grouping;
        public iTunesDB_Track()
        {
            // The parameterless form yields the struct's default, identical to what MEIDA(Int32)
            // produces.
            this.ituensdb_track = new MEIDA();
            this.title = string.Empty;
            this.path = string.Empty;
            this.album = string.Empty;
            this.artist = string.Empty;
            this.genre = string.Empty;
            this.kind = string.Empty;
            this.composer = string.Empty;
            this.EpisodeID = string.Empty;
            this.EpisodeShow = string.Empty;
            this.albumartist = string.Empty;
            this.comments = string.Empty;
            this.category = string.Empty;
            this.grouping = string.Empty;
        }
    }

    /// <summary>
    /// Ten 32-bit fields follow the two 64-bit ids, so in sequential layout the BSTR pointer for
    /// playlistname sits at offset 16 + 40 = 56.
    /// </summary>
    public struct MEDIA_PLAYLIST
    {//播放列表
        public Int64 pid;
        public Int64 parent_pid;
        public Int32 isMasterPlaylistflag;
        public Int32 listSortOrder;
        public Int32 podcastFlag;
        public Int32 groupFlag;
        public Int32 timeStamp1;
        public Int32 distinguished;
        public Int32 isUserFlag;
        public Int32 timeStamp2;
        public Int32 itemCount;
        public Int32 issmart;
        [MarshalAs(UnmanagedType.BStr)]
        public String playlistname;
        /// <summary>
        /// The argument is not read; every number becomes zero and playlistname becomes
        /// string.Empty instead of the null a default struct carries.
        /// </summary>
        public MEDIA_PLAYLIST(Int32 value)
        {
            this.pid = 0;
            this.parent_pid = 0;
            this.isMasterPlaylistflag = 0;
            this.listSortOrder = 0;
            this.podcastFlag = 0;
            this.groupFlag = 0;
            this.timeStamp1 = 0;
            this.distinguished = 0;
            this.isUserFlag = 0;
            this.timeStamp2 = 0;
            this.itemCount = 0;
            this.playlistname = string.Empty;
            this.issmart = 0;
        }
    }
}
