using UnityEngine;


namespace Melvezo
{
	public static class RectExtMethod
	{
		public static Rect Inflate(this Rect rt, float value)
		{
			// Each side moves out by value, or in for a negative value: rect 0,0,10,10 with 2 gives
			// -2,-2,14,14.
			return new Rect(rt.xMin - value, rt.yMin - value, rt.width + value * 2, rt.height + value * 2);
		}
	}
}
