/*
 * Lazily filters a non-generic sequence to the items that cast to TTarget with as; nulls and other
 * types are skipped, and each enumeration walks the source again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace Melvezo
{
	public static class EnumerableExtMethod
	{
		public static IEnumerable<TTarget> Castable<TTarget>(this IEnumerable iter)
			where TTarget : class
		{
			foreach (var i in iter)
			{
				TTarget c = i as TTarget;
				if (c != null)
					yield return c;
			}
		}
	}
}
