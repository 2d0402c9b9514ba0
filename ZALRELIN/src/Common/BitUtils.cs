using System;
using System.Net;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Byte order helpers: network (big endian) and little endian to host order and back.
	/// </summary>
	public static class BitUtils
	{
		public static ushort ReverseBytes(ushort value)
		{
			return (ushort)((value >> 8) | (value << 8));
		}

		public static uint ReverseBytes(uint value)
		{
			return (value >> 24) | ((value >> 8) & 0xFF00u) | ((value << 8) & 0xFF0000u) | (value << 24);
		}

		public static ulong ReverseBytes(ulong value)
		{
			return ((ulong)ReverseBytes((uint)value) << 32) | ReverseBytes((uint)(value >> 32));
		}

		public static short ReverseBytes(short value)
		{
			return (short)ReverseBytes((ushort)value);
		}

		public static int ReverseBytes(int value)
		{
			return (int)ReverseBytes((uint)value);
		}

		public static long ReverseBytes(long value)
		{
			return (long)ReverseBytes((ulong)value);
		}

		public static float ReverseBytes(float value)
		{
			byte[] b = BitConverter.GetBytes(value);
			Array.Reverse(b);
			return BitConverter.ToSingle(b, 0);
		}

		public static double ReverseBytes(double value)
		{
			return BitConverter.Int64BitsToDouble(ReverseBytes(BitConverter.DoubleToInt64Bits(value)));
		}

		public static short NetworkToHostOrder(short value) { return IPAddress.NetworkToHostOrder(value); }
		public static int NetworkToHostOrder(int value) { return IPAddress.NetworkToHostOrder(value); }
		public static long NetworkToHostOrder(long value) { return IPAddress.NetworkToHostOrder(value); }
		public static ushort NetworkToHostOrder(ushort value) { return BitConverter.IsLittleEndian ? ReverseBytes(value) : value; }
		public static uint NetworkToHostOrder(uint value) { return BitConverter.IsLittleEndian ? ReverseBytes(value) : value; }
		public static ulong NetworkToHostOrder(ulong value) { return BitConverter.IsLittleEndian ? ReverseBytes(value) : value; }

		public static short HostToNetworkOrder(short value) { return NetworkToHostOrder(value); }
		public static int HostToNetworkOrder(int value) { return NetworkToHostOrder(value); }
		public static long HostToNetworkOrder(long value) { return NetworkToHostOrder(value); }
		public static ushort HostToNetworkOrder(ushort value) { return NetworkToHostOrder(value); }
		public static uint HostToNetworkOrder(uint value) { return NetworkToHostOrder(value); }
		public static ulong HostToNetworkOrder(ulong value) { return NetworkToHostOrder(value); }
		public static float HostToNetworkOrder(float value) { return BitConverter.IsLittleEndian ? ReverseBytes(value) : value; }
		public static double HostToNetworkOrder(double value) { return BitConverter.IsLittleEndian ? ReverseBytes(value) : value; }

		public static short LEToHost(short value) { return BitConverter.IsLittleEndian ? value : ReverseBytes(value); }
		public static int LEToHost(int value) { return BitConverter.IsLittleEndian ? value : ReverseBytes(value); }
		public static long LEToHost(long value) { return BitConverter.IsLittleEndian ? value : ReverseBytes(value); }
		public static ushort LEToHost(ushort value) { return BitConverter.IsLittleEndian ? value : ReverseBytes(value); }
		public static uint LEToHost(uint value) { return BitConverter.IsLittleEndian ? value : ReverseBytes(value); }
		public static ulong LEToHost(ulong value) { return BitConverter.IsLittleEndian ? value : ReverseBytes(value); }
	}
}
