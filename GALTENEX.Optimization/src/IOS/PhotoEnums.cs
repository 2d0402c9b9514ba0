using System;

namespace GALTENEX.Optimization.IOS
{
    [Flags]
    public enum AlbumCategory
    {
        None = 0,
        Camera = 1,
        Stream = 2,
        Library = 4
    }

    public enum AlbumKind
    {
        Real = 0,
        Virtual = 1
    }

    /// <summary>
    /// ZSAVEDASSETTYPE of the photo database.
    /// </summary>
    public enum AssetType
    {
        Stream = 0,
        Camera = 3,
        Library = 256
    }

    public enum MediaCategoryType
    {
        Camera,
        Lib,
        Stream
    }

    public enum PhotoType
    {
        Photo,
        Video
    }

    public enum PhotoOrientation
    {
    }

    public enum MediaAttributes
    {
        CanModify
    }

    public enum ThumbSizeMode
    {
        Fit,
        Zoom,
        Adjust
    }
}
