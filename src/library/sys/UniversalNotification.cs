/*
 * Holds the settings of one local notification: title, description, delay as a UnityTime, id,
 * sound, vibration and light flags, icon name and a data string. The defaults are sound on,
 * vibration off, lights on, icon "notify_icon_small" and id -1. AppNotifications saves arrays of
 * these with BinaryFormatter and reads them back.
 */
using System;
using library.util.PDTime;


namespace library.sys
{
	using UnityEngine;
	/// <summary>
	/// Required by BinaryFormatter. The protected field names form the saved layout, so renaming or
	/// retyping a field can stop existing notif.dat files from loading.
	/// </summary>
	[Serializable]
	public class UniversalNotification
	{
		protected String _title; // label for Notification
		protected String _description; // text that displays
		protected UnityTime _timeRemaining; // time remaining until the Notification is displayed
		protected int _id;
		protected bool _soundOn = true;
		protected bool _vibrateOn = false;
		protected bool _lightsOn = true;
		protected string _iconName = "notify_icon_small";
		protected string _dataString;

		public UniversalNotification(string title, UnityTime timeRemaining, string DATASTRING = "", string description = "", int id = -1)
		{
			_title = title;
			_timeRemaining = timeRemaining;
			_description = description;
			_id = id;
			_dataString = DATASTRING;
		}

		/// <summary>
		/// The delay is built from seconds alone, with every larger unit set to zero.
		/// </summary>
		public UniversalNotification(string title, int seconds, string DATASTRING = "", string description = "", int id = -1)
		{
			_title = title;
			UnityTime timeRemaining = new UnityTime ();
			timeRemaining.Days = 0;
			timeRemaining.Weeks = 0;
			timeRemaining.Hours = 0;
			timeRemaining.Minutes = 0;
			timeRemaining.Seconds = seconds;
			// Seconds only, e.g. 45 gives 45000 ms.
			timeRemaining.TotalMillis = seconds*1000L;
			_timeRemaining = timeRemaining;
			_description = description;
			_id = id;
			_dataString = DATASTRING;
		}
		public String Title
		{
			get { return _title; }
			set { _title = value; }
		}
		public String Description
		{
			get { return _description; }
			set { _description = value; }
		}
		public UnityTime TimeRemaining
		{
			get { return _timeRemaining; }
			set { _timeRemaining = value; }
		}
		public int ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public bool SoundOn {
			get {
				return _soundOn;
			}
			set {
				_soundOn = value;
			}
		}

		public bool VibrateOn {
			get {
				return _vibrateOn;
			}
			set {
				_vibrateOn = value;
			}
		}

		public bool LightsOn {
			get {
				return _lightsOn;
			}
			set {
				_lightsOn = value;
			}
		}

		public String IconName {
			get {
				return _iconName;
			}
			set {
				_iconName = value;
			}
		}

		public String DATASTRING {
			get {
				return _dataString;
			}
			set {
				_dataString = value;
			}
		}
	}
}
