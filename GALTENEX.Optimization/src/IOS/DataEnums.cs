using System;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Kind of data that the eraser scans, backs up and erases.
    /// </summary>
    [Flags]
    public enum RecoverDataType
    {
        SE_NONE = 0,
        SE_Contact = 0x1,
        SE_Message = 0x2,
        SE_CallHistory = 0x4,
        SE_CalendarReminder = 0x8,
        SE_Notes = 0x10,
        SE_VoiceMemo = 0x20,
        SE_VoiceEmail = 0x40,
        SE_SafariBookmark = 0x80,
        SE_SafariHistory = 0x100,
        SE_SafariCookie = 0x200,
        SE_SafariCache = 0x400,
        SE_Photos = 0x800,
        SE_CameraRoll = 0x1000,
        SE_PhotoStream = 0x2000,
        SE_Music = 0x4000,
        SE_Keyboard = 0x8000,
        SE_LessUsedApp = 0x10000,
        SE_SystemTuneup = 0x20000,
        SE_All = 0x3FFFF
    }

    public enum BackupFunctionKind
    {
        AllScan,
        CheckScan,
        SystemOptimize
    }

    public enum MessageType
    {
        Sms,
        iMessage
    }

    public enum NoteType
    {
        Old,
        New
    }

    public enum CallHistoryType
    {
    }

    public enum FileType
    {
        File,
        Folder
    }

    /// <summary>
    /// flags of a file record in Manifest.mbdb / Manifest.db.
    /// </summary>
    public enum MbdbFileType
    {
        File = 1,
        Folder = 2
    }

    public enum CleanType
    {
        AppNeed
    }

    public enum AppUser
    {
        User,
        System,
        Any
    }

    public enum DeviceConnectAction
    {
        Connection,
        Connect = Connection,
        Disconnect
    }
}
