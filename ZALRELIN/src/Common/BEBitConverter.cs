using System;

namespace ZALRELIN.Common
{
	/// <summary>
	/// "Big Endian BitConverter": reads values stored in Big Endian format.
	/// </summary>
	public static class BEBitConverter
	{
		public static float ToSingle(byte[] value, int startIndex)
		{
			float f = BitConverter.ToSingle(value, startIndex);
			return BitConverter.IsLittleEndian ? BitUtils.ReverseBytes(f) : f;
		}

		public static double ToDouble(byte[] value, int startIndex)
		{
			double d = BitConverter.ToDouble(value, startIndex);
			return BitConverter.IsLittleEndian ? BitUtils.ReverseBytes(d) : d;
		}
	}
}
