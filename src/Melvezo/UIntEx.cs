/*
 * Packs four bytes into a uint, first byte highest, and parses hexadecimal text.
 */
using System;

namespace Melvezo
{
    public static class UIntEx
    {
		public static uint FromByte(byte a, byte b, byte c, byte d)
		{
			// (0x12, 0x34, 0x56, 0x78) gives 0x12345678.
			return ((uint)a << 24) | ((uint)b << 16) | ((uint)c << 8) | d;
		}

		public static uint FromHexString(string str)
		{
			return Convert.ToUInt32(str, 16);
		}
	}
}
