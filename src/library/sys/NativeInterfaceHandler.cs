/*
 * Fetches the running Android activity through Unity's Java bridge by reading UnityPlayer's static
 * currentActivity field.
 */
using UnityEngine;

namespace library.sys {
	public class NativeInterfaceHandler {
		/// <summary>
		/// Unity's current Android activity.
		/// </summary>
		public static AndroidJavaObject getAndroidActivity() {
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}
}
