/*
 * Reads primitive values from a stream by wrapping a BinaryReader and forwarding most calls
 * unchanged. Floating-point reads take raw bytes and decode them through LEBitConverter, while
 * integer reads take BinaryReader's value and pass it through BitUtils.LEToHost. Closing or
 * disposing the wrapper closes the inner reader, and with it the stream, so neither can be read
 * afterwards.
 */
using System;
using Runtime = System.Runtime;
using IO = System.IO;
using ZALRELIN.Common;

namespace System.IO
{

    /// <summary>
    /// Wrapper around System.IO.BinaryReader that reads numbers in Little Endian format.
    /// </summary>
    public class LEBinaryReader : IDisposable
    {
        /// <summary>
        /// Created once in the constructor; its position and encoding govern every read below.
        /// </summary>
        private BinaryReader reader;

        /// <summary>
        /// Char and string reads use BinaryReader's default UTF-8 encoding.
        /// </summary>
        public LEBinaryReader(IO.Stream input)
        {
            this.reader = new BinaryReader(input);
        }
        /// <summary>
        /// The encoding affects only char and string reads, not numbers.
        /// </summary>
        public LEBinaryReader(IO.Stream input, System.Text.Encoding encoding)
        {
            this.reader = new BinaryReader(input, encoding);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public virtual void Close()
        {
            this.reader.Close();
        }
        /// <summary>
        /// Closes the inner reader whatever disposing is, so an override that frees more should
        /// still call this base method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.reader.Close();
        }
        public virtual int PeekChar()
        {
            // Returns -1 at end of stream or when the stream cannot seek.
            return this.reader.PeekChar();
        }
        public virtual int Read()
        {
            return this.reader.Read();
        }
        public virtual int Read(byte[] buffer, int index, int count)
        {
            return this.reader.Read(buffer, index, count);
        }
        public virtual int Read(char[] buffer, int index, int count)
        {
            return this.reader.Read(buffer, index, count);
        }
        public virtual bool ReadBoolean()
        {
            return this.reader.ReadBoolean();
        }
        public virtual byte ReadByte()
        {
            return this.reader.ReadByte();
        }
        public virtual byte[] ReadBytes(int count)
        {
            return this.reader.ReadBytes(count);
        }
        public virtual char ReadChar()
        {
            return this.reader.ReadChar();
        }
        public virtual char[] ReadChars(int count)
        {
            return this.reader.ReadChars(count);
        }
        public virtual float ReadSingle()
        {
            // Four bytes for a float; near the end of the stream ReadBytes returns a shorter array
            // and the conversion then throws.
            byte[] bytes = this.reader.ReadBytes(Runtime.InteropServices.Marshal.SizeOf(typeof(Single)));
            return LEBitConverter.ToSingle(bytes,0);
        }
        public virtual double ReadDouble()
        {
            // Same as ReadSingle, with eight bytes.
            byte[] bytes = this.reader.ReadBytes(Runtime.InteropServices.Marshal.SizeOf(typeof(Double)));
            return LEBitConverter.ToDouble(bytes,0);
        }
        public virtual Int16 ReadInt16()
        {
             // Integers use BinaryReader's own read, then BitUtils.LEToHost, unlike the byte-array
             // path used for floats.
             return BitUtils.LEToHost(this.reader.ReadInt16());
        }
        public virtual Int32 ReadInt32()
        {
            return BitUtils.LEToHost(this.reader.ReadInt32());
        }
        public virtual Int64 ReadInt64()
        {
            return BitUtils.LEToHost(this.reader.ReadInt64());
        }
        public virtual SByte ReadSByte()
        {
            return this.reader.ReadSByte();
        }
        public virtual string ReadString()
        {
            // Expects a 7-bit encoded length prefix before the characters.
            return this.reader.ReadString();
        }
        public virtual UInt16 ReadUInt16()
        {
            return BitUtils.LEToHost(this.reader.ReadUInt16());
        }
        public virtual UInt32 ReadUInt32()
        {
            return BitUtils.LEToHost(this.reader.ReadUInt32());
        }
        public virtual UInt64 ReadUInt64()
        {
            return BitUtils.LEToHost(this.reader.ReadUInt64());
        }

        public virtual IO.Stream BaseStream
        {
            get
            {
                return this.reader.BaseStream;
            }
        }
    }
}
