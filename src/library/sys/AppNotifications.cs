using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using library.util.PDTime;


namespace library.sys
{
	// CLASS: AppNotifcation

	public class AppNotifications
	{
		/// <summary>
		/// The integer value of each member is sent to the native call, so member order fixes the
		/// values: Inexact 0, Exact 1, ExactAndAllowWhileIdle 2.
		/// </summary>
		public enum NotificationExecuteMode { Inexact, Exact, ExactAndAllowWhileIdle }
		static String fullClassName = "com.playdemand.unitynotification.UnityNotificationManager";
		static string mainActivityClassName = "com.unity3d.player.UnityPlayerNativeActivity";
		protected static AppNotifications instance = null;
		protected bool notificationActive = false;
		protected List<UniversalNotification> queuedNotifications = new List<UniversalNotification> ();
		/// <summary>
		/// Rewritten in full from queuedNotifications on every save, so the file always mirrors the
		/// in-memory list at that moment.
		/// </summary>
		readonly string savePath = Application.persistentDataPath + "/notif.dat";

		protected AppNotifications ()
		{
		}

		/// <summary>
		/// Created lazily on first access; the protected constructor keeps callers on this
		/// property.
		/// </summary>
		public static AppNotifications Instance {
			get {
				if (instance == null)
					instance = new AppNotifications ();
				return instance;
			}
		}

		public bool NOTIFICATIONS_ACTIVE {
			get {
				return notificationActive;
			}
			set { 
				notificationActive = value;
			}
		}

		public List<UniversalNotification> QueuedNotifications {
			get {
				return queuedNotifications;
			}
		}

		/// <summary>
		/// A missing preference counts as enabled (default 1), and any nonzero stored value also
		/// counts as enabled.
		/// </summary>
		public void init ()
		{
			notificationActive = PlayerPrefs.GetInt ("notifications-active", 1) != 0;
			// Cancels every ID listed in the save file; the queue and the file themselves are left
			// as they are.
			clearAllNotifications (); // clear waiting notifications
		}

		/// <summary>
		/// Send a local notification after a specific amount of time
		/// Universal notification already contain these variables
		/// </summary>
		/// <param name="title">The title in the notification.</param>
		/// <param name="description">Text that is shown after the title.</param>
		/// <param name="dataString">Information that is returned when the user taps the notification.</param>
		/// <param name="timeRemaining">How long to wait before notification is sent.</param>
		/// <param name="id">The id of the notification.</param>
		public void createNotification (string title, string description, string dataString, UnityTime timeRemaining, int id)
		{
			UniversalNotification uN = new UniversalNotification (title, timeRemaining, dataString, description, id);
			createNotification (uN);
		}

		/// <summary>
		/// The delay is built from seconds alone, e.g. 90 seconds gives TotalMillis 90000.
		/// </summary>
		public void createNotification (string title, string description, string dataString, int seconds, int id = -1)
		{
			UnityTime timeRemaining = new UnityTime (); 
			timeRemaining.Days = 0;
			timeRemaining.Weeks = 0;
			timeRemaining.Hours = 0;
			timeRemaining.Minutes = 0;
			timeRemaining.Seconds = seconds;
			timeRemaining.TotalMillis = seconds*1000L;
			createNotification (title, description, dataString, timeRemaining, id);
		}

		public void createNotification (UniversalNotification uN)
		{
			// exit with error if notifications are disabled
			if (!notificationActive) { 
				Debug.Log ("Notifications Disabled");
				return;
			}
			// add to disk save
			queuedNotifications.Add (uN);
			saveNotificationsToDisk ();
			Debug.Log ("UN: " + uN.Title + "  TIME: " + uN.TimeRemaining.TotalMillis);
			AndroidJavaClass uNM = new AndroidJavaClass (fullClassName);
			if (uNM != null) {
				// The colour is packed as 0xRRGGBB (r*65536 + g*256 + b), so black is sent as 0.
				Color32 col32 = Color.black;
				NotificationExecuteMode executeMode = NotificationExecuteMode.ExactAndAllowWhileIdle;
				// Arguments are positional and must match the Java method's parameter list
				// exactly; booleans are sent as 1 or 0.
				uNM.CallStatic ("SetNotification", uN.ID, uN.TimeRemaining.TotalMillis, uN.Title, uN.Description, uN.Description, uN.SoundOn ? 1 : 0,
					uN.VibrateOn ? 1 : 0, uN.LightsOn ? 1 : 0, String.Empty, uN.IconName, (col32.r * 65536 + col32.g * 256 + col32.b), (int)executeMode, mainActivityClassName); 
			
			}
		}

		public void clearAllNotifications ()
		{
			Debug.Log ("Clearing Notifications");
			AndroidJavaClass uNM = new AndroidJavaClass (fullClassName);
			// With no save file this is an empty array, so nothing is cancelled.
			UniversalNotification[] tmpArray = loadNotificationsFromDisk ();
			if (tmpArray != null) {
				for (int i = 0; i < tmpArray.Length; i++) {
					uNM.CallStatic ("CancelNotification", tmpArray [i].ID);
				}
			}
		}

		public void saveNotificationsToDisk ()
		{
			BinaryFormatter bf = new BinaryFormatter ();
			FileStream file = File.Create (savePath);
			bf.Serialize (file, queuedNotifications.ToArray ());
			file.Close ();
		}

		public UniversalNotification[] loadNotificationsFromDisk ()
		{
			BinaryFormatter bf = new BinaryFormatter ();
			bf.Binder = new NotificationBinder ();
			UniversalNotification[] qNotifArray;
			if (File.Exists (savePath)) {
				using (FileStream file = File.Open (savePath, FileMode.Open)) {
					qNotifArray = (UniversalNotification[])bf.Deserialize (file);
				}
			} else {
				// A missing file yields an empty array rather than null, so callers can loop
				// without a null check.
				qNotifArray = new UniversalNotification[0];
			}
			return qNotifArray;
		}

		// only lets the saved notification types be read back from disk
		sealed class NotificationBinder : SerializationBinder
		{
			public override Type BindToType (string assemblyName, string typeName)
			{
				// Anything other than these three types makes Deserialize throw, so a file holding
				// other types fails to load.
				Type type = Type.GetType (typeName + ", " + assemblyName);
				if (type == typeof(UniversalNotification) || type == typeof(UniversalNotification[]) || type == typeof(UnityTime))
					return type;
				throw new SerializationException ("Unexpected type in notification file: " + typeName);
			}
		}
	}
}
