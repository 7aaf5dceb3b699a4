/*
 * SetDirty takes any Unity object and does nothing with it.
 */
using UnityEngine;

namespace Melvezo
{
	public static class EditorUtilityEx 
	{
		public static void SetDirty(UnityEngine.Object target)
		{
		}
	}
}
