namespace GALTENEX.Optimization.IOS.Interop
{
    public enum CFPropertyListFormat : int
    {
        OpenStepFormat = 1,
        XMLFormat = 100,
        BinaryFormat = 200
    }

    /// <summary>
    /// Unicode and UTF16 share the value 256, so formatting that value may yield either name.
    /// </summary>
    public enum CFStringEncoding : int
    {
        WindowsLatin1 = 1280, //Windows Latin 1
        ISOLatin1 = 513, //ISO Latin 1
        ASCII = 1536, //ASCII
        UTF8 = 134217984, //UTF8
        Unicode = 256, //same as UTF16
        UTF16 = 256, // An alias of CFStringEncodingUnicode.
        UTF16BE = 268435712, //UTF16 Big-endian
        UTF16LE = 335544576 //UTF16 Little-endian
    }

    public enum CFTypes : int
    {
        CFArray = 0,
        CFBoolean = 1,
        CFData,
        CFNumber,
        CFDictionary,
        CFString
    }
}
