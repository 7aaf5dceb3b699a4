using UnityEngine;


namespace Melvezo
{
    public static class IntEx
    {
		public static int FromByte(byte a, byte b, byte c, byte d)
		{
			// a's top bit lands in the sign bit, so a = 128 gives a negative int.
			return (a << 24) | (b << 16) | (c << 8) | d;
		}

		/// <summary>
		/// The number of 0 bits above the highest 1 bit; 32 for 0.
		/// </summary>
		public static int CountLeadingZeroes(this int value)
		{
			return System.Numerics.BitOperations.LeadingZeroCount((uint)value);
		}
	}
}
