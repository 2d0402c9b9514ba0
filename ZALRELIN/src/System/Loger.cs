using System.Diagnostics;

namespace System
{
    public enum LogerLevel
    {
        Trace = 0x01,
        Debug = 0x02,
        Info = 0x04,
        Warn = 0x08,
        Error = 0x10,
        All = (Trace | Debug | Info | Warn | Error)
    }

    /// <summary>
    /// Writes log lines to System.Diagnostics.Trace (the program adds a file listener) and flushes.
    /// </summary>
    public static class Loger
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
            Trace.Flush();
        }

        public static void WriteLine(string message, LogerLevel level)
        {
            Trace.WriteLine(message, level.ToString());
            Trace.Flush();
        }

        public static void WriteLine(string message, Exception error)
        {
            WriteLine(message + error, LogerLevel.Error);
        }

        /// <param name="details">true writes the whole exception with its stack, false only its message.</param>
        public static void WriteLine(Exception error, bool details, string message)
        {
            WriteLine(message + ": " + (details ? error.ToString() : error.Message), LogerLevel.Error);
        }

        public static void Write(Exception error)
        {
            WriteLine(error.ToString(), LogerLevel.Error);
        }

        public static void Write(string message, Exception error)
        {
            WriteLine(message, error);
        }
    }
}
