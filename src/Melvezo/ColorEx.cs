/*
 * Converts 0–255 integer channels to Unity's 0–1 float Color, e.g. 128 to about 0.502, without
 * clamping.
 */
using UnityEngine;

namespace Melvezo
{
	public static class ColorEx
	{
		public static Color FromInt(int r, int g, int b)
		{
			return new Color(r / 255.0f, g / 255.0f, b / 255.0f, 255 / 255.0f);
		}

		public static Color FromInt(int r, int g, int b, int a)
		{
			return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
		}
	}
}
