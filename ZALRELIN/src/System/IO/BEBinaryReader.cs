/*
 * Reads binary data from a stream through a wrapped BinaryReader. Multi-byte integers are handed
 * to BitUtils.NetworkToHostOrder, and the raw bytes of floats and doubles go to BEBitConverter.
 * Bytes, booleans, characters and strings pass through unchanged. The wrapper owns its reader, so
 * closing or disposing it also closes the stream given to the constructor.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace System.IO
{
	/// <summary>
	/// Summary description for BEBinaryReader.
	/// </summary>
	public class BEBinaryReader : IDisposable
	{
		/// <summary>
		/// Owned reader; every read and BaseStream go through it.
		/// </summary>
		BinaryReader reader;

		public BEBinaryReader(Stream input)
		{
			reader = new BinaryReader(input);
		}

		public BEBinaryReader(Stream input, Encoding encoding)
		{
			reader = new BinaryReader(input, encoding);
		}

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Close()
		{
			reader.Close();
		}

		protected virtual void Dispose(bool disposing)
		{
			// Closes the reader whether or not disposing is true, so Dispose and Close end in the
			// same state; BinaryReader.Close also closes the underlying stream.
			reader.Close();
		}

		#endregion

		public virtual int PeekChar()
		{
			return reader.PeekChar();
		}

		public virtual int Read()
		{
			return reader.Read();
		}

		public virtual int Read(byte[] buffer, int index, int count)
		{
			return reader.Read(buffer, index, count);
		}

		public virtual int Read(char[] buffer, int index, int count)
		{
			return reader.Read(buffer, index, count);
		}

		public virtual bool ReadBoolean()
		{
			return(reader.ReadBoolean());
		}

		public virtual byte ReadByte()
		{
			return(reader.ReadByte());
		}

		public virtual byte[] ReadBytes(int count)
		{
			return(reader.ReadBytes(count));
		}

		public virtual char ReadChar()
		{
			return(reader.ReadChar());
		}

		public virtual char[] ReadChars(int count)
		{
			return(reader.ReadChars(count));
		}

		public virtual float ReadSingle()
		{
			// Requests Marshal.SizeOf(float) bytes, which is 4, as a raw array rather than calling
			// reader.ReadSingle, so the bytes reach BEBitConverter.ToSingle in stream order,
			// starting at offset 0.
			byte[] b = reader.ReadBytes(Marshal.SizeOf(typeof(float)));
			return BEBitConverter.ToSingle(b, 0);
		}

		public virtual double ReadDouble()
		{
			// Same approach as ReadSingle, with 8 bytes for a double.
			byte[] b = reader.ReadBytes(Marshal.SizeOf(typeof(double)));
			return BEBitConverter.ToDouble(b, 0);
		}

		public virtual short ReadInt16()
		{
			// BinaryReader reads the two bytes little-endian, and the result is then passed to
			// BitUtils.NetworkToHostOrder; the other integer reads below work the same way.
			return(BitUtils.NetworkToHostOrder(reader.ReadInt16()));
		}

		public virtual int ReadInt32()
		{
			return(BitUtils.NetworkToHostOrder(reader.ReadInt32()));
		}

		public virtual long ReadInt64()
		{
			return(BitUtils.NetworkToHostOrder(reader.ReadInt64()));
		}

		public virtual sbyte ReadSByte()
		{
			return(reader.ReadSByte());
		}

		public virtual string ReadString()
		{
			// Not reordered: it uses BinaryReader's own format, a 7-bit encoded length prefix
			// followed by text bytes in the reader's encoding.
			return(reader.ReadString());
		}

		public virtual ushort ReadUInt16()
		{
			return(BitUtils.NetworkToHostOrder(reader.ReadUInt16()));
		}

		public virtual uint ReadUInt32()
		{
			return(BitUtils.NetworkToHostOrder(reader.ReadUInt32()));
		}

		public virtual ulong ReadUInt64()
		{
			return(BitUtils.NetworkToHostOrder(reader.ReadUInt64()));
		}

		public virtual Stream BaseStream
		{
			get
			{
				return reader.BaseStream;
			}
		}
	}
}
