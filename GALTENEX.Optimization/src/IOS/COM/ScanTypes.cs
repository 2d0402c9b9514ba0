/*
 * Records and callbacks for a device data scan. Contacts, photos, messages, calendar or reminder
 * items and bookmarks each come as a sequential struct with fixed inline Unicode text buffers.
 * ScanDataCallBack hands over an untyped pointer together with a data type and a progress value.
 * WhenBackupFiles reports a backup file path and whether the backup is complete. Because the
 * layouts are sequential, field order, types and buffer sizes must match the native side exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace GALTENEX.Optimization.IOS.COM
{
    public enum NotificationMessage
    {
        Connected = 1,
        Disconnected,
        Unknown
    };

    public enum SmsType
    {
        Sms = 0,
        iMessage = 1,
        SYSTEM_SMS
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ScanContact
    {
        public Int32 nRowid;
        public Int32 nPhones;
        public Int32 nEmail;

        /// <summary>
        /// With CharSet.Unicode, each ByValTStr is an inline UTF-16 array. SizeConst 512 therefore
        /// takes 1024 bytes and holds at most 511 characters before the terminator, so longer text
        /// is cut when it is sent to native code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrFirstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrMiddleName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrLastName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrCompany;

        /// <summary>
        /// This 1024-character buffer is twice the width of the name fields, so it takes 2048 bytes
        /// inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public String PhoneNumbers;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public String Emails;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ScanPhoto
    {
        public Int32 nSize;
        public Int32 zpk;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrPath;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrCreateDate;
    }

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct SacnMessage
    {
        public Int32 nRowId;

        public Int32 nChatId;

        /// <summary>
        /// llDate stays a raw 64-bit value; no conversion to a date happens here.
        /// </summary>
        public Int64 llDate;

        /// <summary>
        /// Boolean fields marshal as a 4-byte Win32 BOOL by default, so each takes four bytes here,
        /// not one.
        /// </summary>
        public Boolean bSend;

        public Boolean bSuccessed;

        /// <summary>
        /// Enum fields marshal as their underlying int: Sms is 0 and iMessage is 1.
        /// </summary>
        public SmsType eMessageType;

        public ChatType ChatType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public String bstrChatPhones;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrSubject;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public String bstrSmsContect;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrPhoneNum;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ScanCalendarReminder
    {
        /// <summary>
        /// This field is first in the struct, so it sits at offset zero, ahead of every text
        /// buffer.
        /// </summary>
        public CalendarOrReminderType eType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrTitle;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrStartDate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrEndDate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public String bstrNote;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrList;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrDate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrLocation;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ScanSafairBookmark
    {
        public Int32 nRowid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrTitle;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrURL;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public String bstrFolderName;
    }

    /// <summary>
    /// The int result goes back to the caller, and bComplete crosses as a 4-byte BOOL by default.
    /// </summary>
    public delegate int WhenBackupFiles(String BackupFilepath, Boolean bComplete);

    /// <summary>
    /// The signature does not say which struct scaninfo points to. The receiver must read it with
    /// the layout that matches datatype.
    /// </summary>
    public delegate int ScanDataCallBack(RecoverDataType datatype, Int32 nProgress, IntPtr scaninfo);
}
