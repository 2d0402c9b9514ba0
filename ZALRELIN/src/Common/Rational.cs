/*
 * Reads a fraction from eight host-order bytes, numerator first, and yields it as a double; a zero
 * denominator gives infinity or NaN.
 */
using System;
using ZALRELIN.Common;

namespace ZALRELIN.Common
{
	public class Rational
	{
		public int numerator;
		public int denominator;
		public Rational(byte[] buffer) : this(buffer, 0)
		{
		}
		public Rational(byte[] buffer, int index)
		{
			numerator = (BitConverter.ToInt32(buffer,index));
			denominator = (BitConverter.ToInt32(buffer,index + 4));
		}
		public double ToDouble
		{
			get
			{
				return ((double)numerator) / ((double)denominator);
			}
		}
	}
}
