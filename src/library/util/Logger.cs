/*
 * Writes each debug message unchanged to Unity's log through Debug.Log.
 */
using UnityEngine;

namespace library.util {
	public class Logger {
		public static void debug(string message) {
			Debug.Log(message);
		}
	}
}
