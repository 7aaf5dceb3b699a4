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
	}
}
