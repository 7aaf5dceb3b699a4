/*
 * Stopwatch measured in seconds of Time.realtimeSinceStartup. The constructor and Reset record
 * StartTime, and Elapsed returns the seconds since then.
 */
using System;
using UnityEngine;

namespace Melvezo {
	/// <summary>
	/// try the easy-timer(for develpoing)
	/// </summary>
	public class Timer {
		public float StartTime;

		public Timer() {
			Reset();
		}

		public float Elapsed { 
			get{ return Time.realtimeSinceStartup - StartTime; }
		}

		public void Reset() { 
			StartTime = Time.realtimeSinceStartup;
		}

		public static string NowString() {
			var time = DateTime.Now;
			// D4 pads milliseconds to four digits, so 9:05:03.045 prints as 09:05:03:0045.
			return string.Format( "{0:D2}:{1:D2}:{2:D2}:{3:D4}",
				time.Hour,
				time.Minute,
				time.Second,
				time.Millisecond
			);
		}
	}
}
