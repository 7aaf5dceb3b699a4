using UnityEngine;


namespace Melvezo
{
	public static class RectExtMethod
	{
		public static Rect Inflate(this Rect rt, float value)
		{
			int xOffset = 1;
			int yOffset = 1;
			if (value > 0)
			{
				xOffset = 2;
				yOffset = 2;
			}
						
			// A positive value grows each side by value: rect 0,0,10,10 with 2 gives -2,-2,14,14.
			return new Rect(rt.xMin - value, rt.yMin - value, rt.width + value * xOffset, rt.height + value * yOffset);
		}
	}
}
