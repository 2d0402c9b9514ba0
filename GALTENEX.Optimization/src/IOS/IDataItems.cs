using System;
using System.Collections.Generic;

namespace GALTENEX.Optimization.IOS
{
    public interface IObjectIdKeyDataItem
    {
        object Id { get; }
    }

    public interface ICallHistory : IObjectIdKeyDataItem
    {
    }

    public interface IThreadItem
    {
    }

    public interface ISmsThreadList : IList<IThreadItem>
    {
    }

    public interface ISmsItem
    {
    }

    public interface IPhoneAddress
    {
    }

    public interface IAttachment
    {
    }

    public interface IPhoto : IObjectIdKeyDataItem
    {
        string Path { get; }
    }

    public interface IPhotoList : IList<IPhoto>
    {
    }

    public interface IPhotoInfo
    {
        int Id { get; }
        string Title { get; }
        string Path { get; }
        MediaCategoryType Category { get; }
        DateTime CreateTime { get; }
        PhotoType Type { get; }
        long Size { get; }
        double Duration { get; }
        DateTime ModifyTime { get; }
        string UID { get; }
    }

    public interface IAlbumInfo
    {
    }

    public interface INote
    {
    }

    public interface IBrowserHistory
    {
    }

    public interface IAppItem
    {
    }

    public interface IDeletedContact
    {
    }

    public interface IDeletedCalendarReminder
    {
    }

    public interface IDeletedVoiceMemo
    {
    }

    public interface IDeletedSafariBookMark
    {
    }

    public interface IDeletedPhoto
    {
    }
}
