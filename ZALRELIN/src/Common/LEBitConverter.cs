using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// "Little Endian BitConverter"
	/// Wrapper around System.BitConverter that always reads and writes in Little Endian format.
	/// </summary>
	public static class LEBitConverter
	{
		//WORD <=LE=> short
		#region ToInt16
		public static short ToInt16(byte[] value, int startIndex)
		{
			// Signed values are read as unsigned, reversed, then cast back, so the bit pattern is
			// kept and only the byte order changes.
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToInt16(value, startIndex);
			else
				return (short)BitUtils.ReverseBytes(BitConverter.ToUInt16(value, startIndex));
		}
		#endregion

		//WORD <=LE=> unsigned short
		#region ToUInt16
		public static ushort ToUInt16(byte[] value, int startIndex)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToUInt16(value, startIndex);
			else
				return BitUtils.ReverseBytes(BitConverter.ToUInt16(value, startIndex));
		}
		#endregion

		//DWORD <=LE=> int
		#region ToInt32
		public static Int32 ToInt32(byte[] value, int startIndex)
		{
			if(BitConverter.IsLittleEndian)
                return BitConverter.ToInt32(value, startIndex);
			else
				return (int)BitUtils.ReverseBytes(BitConverter.ToUInt32(value, startIndex));
		}
		#endregion

		//DWORD <=LE=> unsigned int
		#region ToUInt32
		public static UInt32 ToUInt32(byte[] value, int startIndex)
		{
			if(BitConverter.IsLittleEndian)
                return BitConverter.ToUInt32(value, startIndex);
			else
				return BitUtils.ReverseBytes(BitConverter.ToUInt32(value, startIndex));
		}
		#endregion

		//long long <=LE=> long
		#region ToInt64
		public static Int64 ToInt64(byte[] value, int startIndex)
		{
			if(BitConverter.IsLittleEndian)
                return BitConverter.ToInt64(value, startIndex);
			else
				return (long)BitUtils.ReverseBytes(BitConverter.ToUInt64(value, startIndex));
		}
		#endregion

		//unsigned long long <=LE=> unsigned long
		#region ToUInt64
		public static UInt64 ToUInt64(byte[] value, int startIndex)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToUInt64(value, startIndex);
			else
				return BitUtils.ReverseBytes(BitConverter.ToUInt64(value, startIndex));
		}
		#endregion

		#region DWORD
		/// <summary>
		/// Reads a little-endian unsigned value of 1, 2, 3, 4 or 8 bytes. Any other count throws
		/// InvalidOperationException.
		/// </summary>
		public static UInt32 ToUInt32(byte[] value, int startIndex, int count)
		{
			switch (count)
			{
				default: throw new InvalidOperationException();
				case 1: return value[startIndex];
				case 2: return ToUInt16(value, startIndex);
				// BitConverter has no three-byte overload, so the third byte is shifted into bits
				// 16 to 23. Bytes 01 02 03 give 0x030201.
				case 3: return ToUInt16(value, startIndex) + ((UInt32)value[startIndex + 2] << 16);
				case 4: return ToUInt32(value, startIndex);
				// Only the low 32 bits of the eight-byte value are kept.
				case 8: return (UInt32)ToUInt64(value, startIndex);
			}
		}
		public static Int64 ToInt64(byte[] value, int startIndex, int count)
		{
			// Counts 2 and 4 sign-extend through the signed readers, while 1 and 3 zero-extend. FF
			// FF gives -1, but FF alone gives 255.
			switch (count)
			{
				default: throw new InvalidOperationException();
				case 1: return value[startIndex];
				case 2: return ToInt16(value, startIndex);
				// The sum is computed as int and cast to uint, so the three-byte result is never
				// negative.
				case 3: return (uint)(ToUInt16(value, startIndex) + (value[startIndex + 2] << 16));
				case 4: return ToInt32(value, startIndex);
				case 8: return ToInt64(value, startIndex);
			}
		}
		public static UInt64 ToUInt64(byte[] value, int startIndex, int count)
		{
			switch (count)
			{
				default: throw new InvalidOperationException();
                case 1: return value[startIndex];
                case 2: return ToUInt16(value, startIndex);
                case 3: return (uint)(ToUInt16(value, startIndex) + (value[startIndex + 2] << 16));
                case 4: return ToUInt32(value, startIndex);
                case 8: return ToUInt64(value, startIndex);
			}
		}
		#endregion

		//float <=LE=> float
		#region ToSingle
		public static Single ToSingle(byte[] value, int startIndex)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToSingle(value, startIndex);
			else
				return BitUtils.ReverseBytes(BitConverter.ToSingle(value, startIndex));
		}
		#endregion

		//double <=LE=> double
		#region ToDouble
		public static double ToDouble(byte[] value, int startIndex)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToDouble(value, startIndex);
			else
				return BitUtils.ReverseBytes(BitConverter.ToDouble(value, startIndex));
		}
		#endregion

		// Converts a Boolean into an array of bytes
		// with length one.
		#region GetBytes
		public static byte[] GetBytes(bool value)
		{
			// A single byte has no order to fix, so no host check is needed.
			return BitConverter.GetBytes(value);
		}

		// Converts a short into an array of bytes
		// with length two.
		public static byte[] GetBytes(short value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		// Converts an int into an array of bytes
		// with length four.
		public static byte[] GetBytes(int value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		// Converts a long into an array of bytes
		// with length eight.
		public static byte[] GetBytes(long value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		// Converts a ushort into an array of bytes
		// with length two.
		public static byte[] GetBytes(ushort value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		// Converts an uint into an array of bytes
		// with length four.
		public static byte[] GetBytes(uint value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		// Converts an unsigned long into an array of bytes
		// with length eight.
		public static byte[] GetBytes(ulong value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		// Converts a float into an array of bytes
		// with length four.
		public static byte[] GetBytes(float value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		// Converts a double into an array of bytes
		// with length eight.
		public static byte[] GetBytes(double value)
		{
			if (BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(value);
			else
				return BitConverter.GetBytes(BitUtils.ReverseBytes(value));
		}

		/// <summary>
		/// Writes the low bytesCount bytes of value, least significant first, and drops the higher
		/// bits. Counts other than 1, 2, 3, 4 and 8 throw.
		/// </summary>
		public static byte[] GetBytes(uint value, int bytesCount)
		{
			switch (bytesCount)
			{
				default: throw new InvalidOperationException();
				case 1: return new byte[] { (byte)value};
				case 2: return GetBytes((ushort)value);
				// Built by hand because BitConverter has no three-byte form. 0x00123456 becomes 56
				// 34 12.
				case 3:
					byte[] result = new byte[3];
					result[2] = (byte)(value >> 16);
					result[1] = (byte)(value >> 8);
					result[0] = (byte)value;
					return result;
				case 4: return GetBytes(value);
				// Zero-extended, so bytes 4 to 7 of the result are always zero.
				case 8: return GetBytes((ulong)value);
			}
		}

		public static byte[] GetBytes(ulong value, int bytesCount)
		{
			switch (bytesCount)
			{
				default: throw new InvalidOperationException();
				case 1: return new byte[] { (byte)value };
				case 2: return GetBytes((ushort)value);
				case 3:
					byte[] result = new byte[3];
					result[2] = (byte)(value >> 16);
					result[1] = (byte)(value >> 8);
					result[0] = (byte)value;
					return result;
				case 4: return GetBytes((uint)value);
				case 8: return GetBytes(value);
			}
		}

		/// <summary>
		/// The cast keeps the bits, so with bytesCount 8 a negative int is not sign-extended. -1
		/// gives FF FF FF FF 00 00 00 00.
		/// </summary>
		public static byte[] GetBytes(int value, int bytesCount)
		{
			return GetBytes((uint)value, bytesCount);
		}
		#endregion
	}	
}
