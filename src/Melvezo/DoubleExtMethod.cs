/*
 * Tests whether two doubles differ by strictly less than the margin, so a zero margin never
 * matches.
 */
using UnityEngine;

namespace Melvezo
{
	public static class DoubleExtMethod
	{
		public static bool EqualWithinError(this double f1, double f2, double ErrorMargin)
		{
			double Delta = (f1 - f2);
			return (-ErrorMargin < Delta && Delta < ErrorMargin);
		}
	}
} // namespace Melvezo
