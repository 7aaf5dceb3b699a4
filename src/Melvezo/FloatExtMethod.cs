/*
 * Float checks used before dividing or comparing: zero, NaN, finiteness, and closeness within a
 * strict error bound.
 */
using UnityEngine;


namespace Melvezo
{
	public static class FloatExtMethod
	{
		public static bool IsEpsilonRange(this float value)
		{
			// float.Epsilon is the smallest positive subnormal, so in practice only zero passes.
			return -float.Epsilon <= value && value <= float.Epsilon;
		}

		public static bool IsBadDividingFloat(this float value)
		{
			// Infinity is not flagged; only NaN and zero are.
			return float.IsNaN(value) || value.IsEpsilonRange();
		}
		
		public static bool EqualWithError(this float a, float b, float error)
		{
			float delta = (a - b);
			
			return (-error < delta && delta < error);
		}

		public static bool IsValid(this float f)
		{
			return !float.IsNaN(f) && !float.IsInfinity(f);
		}
	}
} // namespace Melvezo
