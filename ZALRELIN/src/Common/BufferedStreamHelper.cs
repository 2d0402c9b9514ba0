/*
 * Extension methods that ask any Stream how far it is buffered and route progress handlers to it.
 * Memory, file and unmanaged-memory streams report NoNeed straight away. Other streams answer
 * through IBufferedStream when they implement it, and fall back to None otherwise. The handler
 * methods add or remove a subscriber only on IBufferedStream implementations, and do nothing for
 * null or plain streams.
 */
using System.IO;
using System.ComponentModel;

namespace ZALRELIN.Common
{
    public enum StreamBufferedLevel
    {
        None,
        Block,
        Full,
        NoNeed,
    }

    public interface IBufferedStream
    {
        StreamBufferedLevel BufferedLevel { get; }

        event ProgressChangedEventHandler BufferedProgressChanged;
    }

    public static class BufferedStreamHelper
    {
        public static StreamBufferedLevel GetBufferedLevel(this Stream This)
        {
            if (This != null)
            {
                // These types are checked before the interface, so a MemoryStream subclass that
                // also implements IBufferedStream still reports NoNeed.
                if (This is MemoryStream
                    || This is FileStream
                    || This is UnmanagedMemoryStream)
                {
                    return StreamBufferedLevel.NoNeed;
                }

                IBufferedStream bufferedStream = This as IBufferedStream;
                if (bufferedStream != null)
                {
                    return bufferedStream.BufferedLevel;
                }
            }

            return StreamBufferedLevel.None;
        }

        public static void AddBufferedProgressHandler(
            this Stream This,
            ProgressChangedEventHandler value)
        {
            if (This != null)
            {
                IBufferedStream bufferedStream = This as IBufferedStream;
                if (bufferedStream != null)
                {
                    bufferedStream.BufferedProgressChanged += value;
                }
            }
        }

        public static void RemoveBufferedProgressHandler(
            this Stream This,
            ProgressChangedEventHandler value)
        {
            if (This != null)
            {
                IBufferedStream bufferedStream = This as IBufferedStream;
                if (bufferedStream != null)
                {
                    bufferedStream.BufferedProgressChanged -= value;
                }
            }
        }
    }
}
