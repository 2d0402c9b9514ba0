/*
 * Produces random 64-bit and 32-bit integers from one shared Random instance seeded from a new
 * GUID's hash.
 */
using System;

namespace System
{
    public static class RandomHelper
    {
        private static Random rand = new Random(Guid.NewGuid().GetHashCode());

        public static long RandomInt64Value()
        {
            byte[] randomNumbers = new byte[sizeof(Int64)];
            rand.NextBytes(randomNumbers);
            // All eight random bytes become the long, so negative values are possible.
            return BitConverter.ToInt64(randomNumbers, 0);
        }
        public static int RandomInt32Value()
        {
            // The upper bound is exclusive, so Int32.MaxValue is never returned.
            return rand.Next(Int32.MinValue, Int32.MaxValue);
        }
    }
}
