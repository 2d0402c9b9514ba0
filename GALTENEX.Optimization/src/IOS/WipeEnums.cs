using System;

namespace GALTENEX.Optimization.IOS
{
    [Flags]
    public enum WipeCategory
    {
        None = 0,
        OpenFindMyiPhone = 1,
        Media = 2,
        Photo = 4,
        App = 8,
        Setting = 16,
        BackupEncry = 32,
        WipeData = 64
    }

    [Flags]
    public enum WipeSomeCategory
    {
        None = 0,
        OpenFindMyiPhone = 1,
        Contacts = 2,
        Messages = 4,
        MsgAttach = 8,
        CallHistory = 16,
        CalendarAndReminder = 32,
        Notes = 64,
        VoiceMemo = 128,
        SafariBookmark = 256,
        SafariHistory = SafariBookmark, // one Safari step (PartEraserManger) scrubs bookmarks and history
        Photo = 1024,
        App = 2048,
        RestoreiDevice = 4096,
        RebootEfficient = 8192,
        WipeData = 16384
    }

    [Flags]
    public enum ClearUpType
    {
        None = 0,
        Contact = 1,
        SMS = 2,
        SmsAttach = 4,
        CallHistory = 8,
        Calendar = 16,
        Reminder = 32,
        Note = 64,
        Photo = 128,
        BrowserHistory = 256,
        BrowserCache = 512,
        Cookies = 1024,
        KeyboardRecords = 2048
    }

    /// <summary>
    /// Step of the full erase, printed to the front end as its number (0 = not started).
    /// </summary>
    public enum WipeFullKind
    {
        Media = 1001,
        Photos,
        Apps,
        PrivacylData,
        SystemSetting,
        WipeData
    }

    /// <summary>
    /// Step of the partial erase, printed to the front end as its number; 2011 and 2012 are
    /// also the commands that resume the erase at the photo library import and the fill.
    /// </summary>
    public enum EraseDataStep
    {
        None = 0,
        Photo = 2001,
        Contact,
        Note,
        CalendarReminder,
        CallHistory,
        SafariBookMarkAndHistory,
        Message,
        MsgAttach,
        Restore,
        MEPartWipeRestore = Restore,
        // the full erase's step whose reboot (after the settings restore) comes before the fill
        MEFillData = (int)WipeFullKind.SystemSetting,
        ImportPhotoLibrary = 2011,
        MEPartWipePhoto = ImportPhotoLibrary,
        Fill = 2012,
        MEPartWipeFillData = Fill
    }

    public enum WipeStep
    {
        None,
        OpenFindMyiPhone,
        Backup,
        App,
        Media,
        Photo,
        Setting,
        Contacts,
        Messages,
        CallHistory,
        CalendarAndReminder,
        Notes,
        VoiceMemo,
        SafariBookmark,
        SafariHistory,
        EraserPhoto,
        RestoreiDevice,
        RebootEfficient,
        WipeData
    }

    public enum WipeType
    {
        WipeAll,
        WipeSome
    }

    public enum WipeLevel
    {
        Lower,
        Medium,
        High
    }

    public enum FillDataType
    {
        Zero,
        One,
        Rand,
        File
    }
}
