using System;
using UnityEngine;

namespace library.util.PDTime {
	/// <summary>
	/// A span of time, saved with notifications by BinaryFormatter, so its fields are plain numbers.
	/// </summary>
	[Serializable]
	public class UnityTime {
		public int Weeks;
		public int Days;
		public int Hours;
		public int Minutes;
		public int Seconds;
		public long TotalMillis;
	}

	public class PDTime {
		/// <summary>
		/// A unit is its length in milliseconds.
		/// </summary>
		public const int TIME_MILLIS = 1;
		public const int TIME_SECONDS = 1000;

		/// <summary>
		/// Time since the game started, in whole units.
		/// </summary>
		public static long getTime(int unit) {
			return (long)(Time.realtimeSinceStartup * 1000) / unit;
		}

		/// <summary>
		/// Unix time in seconds.
		/// </summary>
		public static long getTimeStamp() {
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
