/*
 * Builds Color32 values from integers, packed 32-bit words or 0–1 floats, and compares two of them
 * channel by channel.
 */
using UnityEngine;


namespace Melvezo
{
	public static class Color32Ex
    {
        public static Color32 FromInt(int r, int g, int b)
        {   
            // Each int cast to byte keeps only its low eight bits, so 256 becomes 0 and -1 becomes
            // 255; alpha is fully opaque.
            return new Color32((byte)r, (byte)g, (byte)b, 255);
        }

		public static Color32 FromInt(int r, int g, int b, int a)
		{
			return new Color32((byte)r, (byte)g, (byte)b, (byte)a);
		}

        public static bool Equals(Color32 c1, Color32 c2)
        {
            return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
        }

		public static Color32 FromUIntARGB(uint value)
		{
			// Alpha sits in the high byte: 0x80FF0000 gives a 128, r 255, g 0, b 0.
			byte a = (byte)(value >> 24);
			byte r = (byte)((value & 0xFF0000) >> 16);
			byte g = (byte)((value & 0x00FF00) >> 8);
			byte b = (byte)(value & 0x0000FF);
			return new Color32(r, g, b, a);
		}

		public static Color32 FromUIntRGBA(uint value)
		{
			// Same packing shifted one byte: red is highest and alpha lowest.
			byte r = (byte)(value >> 24);
			byte g = (byte)((value & 0xFF0000) >> 16);
			byte b = (byte)((value & 0x00FF00) >> 8);
			byte a = (byte)(value & 0x0000FF);
			return new Color32(r, g, b, a);
		}

        public static Color32 FromFloat(float r, float g, float b, float a)
        {
            // The cast truncates, so 0.5 gives 127, not 128.
            return new Color32((byte)(255f * r), (byte)(255f * g), (byte)(255f * b), (byte)(255f * a));
        }
	}
}
