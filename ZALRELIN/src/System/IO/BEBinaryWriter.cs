/*
 * Writes binary data to a stream through a wrapped BinaryWriter. Every multi-byte number,
 * including float and double, is first passed through BitUtils.HostToNetworkOrder. Bytes,
 * booleans, characters, arrays and strings are written unchanged. Closing or disposing the wrapper
 * closes the writer and the stream.
 */
using System;
using System.IO;
using System.Text;
using ZALRELIN.Common;

namespace System.IO
{
	/// <summary>
	/// Summary description for BEBinaryWriter.
	/// </summary>
	public class BEBinaryWriter : IDisposable
	{
		/// <summary>
		/// Owned writer; every write, Flush, Seek and BaseStream pass through it.
		/// </summary>
		BinaryWriter writer;

		public BEBinaryWriter(Stream output)
		{
			writer = new BinaryWriter(output);
		}

		public BEBinaryWriter(Stream output, Encoding encoding)
		{
			writer = new BinaryWriter(output, encoding);
		}

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Close()
		{
			writer.Close();
		}

		protected virtual void Dispose(bool disposing)
		{
			// Closes the writer regardless of disposing; BinaryWriter.Close flushes and closes the
			// underlying stream.
			writer.Close();
		}

		#endregion

		public virtual void Flush()
		{
			writer.Flush();
		}

		public virtual long Seek(int offset, SeekOrigin origin)
		{
			// BinaryWriter.Seek flushes pending data, moves the stream and returns the new
			// position; because the offset is an int, one call moves at most about 2 GB.
			return(writer.Seek(offset, origin));
		}

		public virtual void Write(bool value)
		{
			writer.Write(value);
		}

		public virtual void Write(byte value)
		{
			writer.Write(value);
		}

		public virtual void Write(byte[] buffer)
		{
			writer.Write(buffer);
		}

		public virtual void Write(char[] chars)
		{
			writer.Write(chars);
		}

		public virtual void Write(sbyte value)
		{
			writer.Write(value);
		}

		public virtual void Write(char ch)
		{
			writer.Write(ch);
		}

		public virtual void Write(float value)
		{
			// The BinaryWriter.Write overload that runs, and so the number of bytes written,
			// follows from what BitUtils.HostToNetworkOrder returns for a float.
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(double value)
		{
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(short value)
		{
			// Each integer overload converts with BitUtils.HostToNetworkOrder, then BinaryWriter
			// writes the result in its own little-endian layout.
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(int value)
		{
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(long value)
		{
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(string value)
		{
			// Strings use BinaryWriter's format: a 7-bit encoded byte-length prefix, then the
			// encoded bytes, with no reordering. BEBinaryReader.ReadString reads this back when it
			// uses the same encoding.
			writer.Write(value);
		}

		public virtual void Write(ushort value)
		{
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(uint value)
		{
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(ulong value)
		{
			writer.Write(BitUtils.HostToNetworkOrder(value));
		}

		public virtual void Write(byte[] buffer, int index, int count)
		{
			// Writes count bytes from buffer, starting at index, as given.
			writer.Write(buffer, index, count);
		}

		public virtual void Write(char[] chars, int index, int count)
		{
			writer.Write(chars, index, count);
		}

		public virtual Stream BaseStream
		{
			get
			{
				return writer.BaseStream;
			}
		}
	}
}
