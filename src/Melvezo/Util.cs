using UnityEngine;


namespace Melvezo {
	/// <summary>
	/// Class of a never-changing values
	/// </summary>
	public class Util {
		public const float Sqrt2 = 1.4142135f;
		public const float Sqrt3 = 1.7320508f;

		/// <summary>
		/// For reference types only the references trade places.
		/// </summary>
		public static void Swap<T>(ref T a, ref T b) {
			var t = a;
			a = b;
			b = t;
		}
	}
}
