using UnityEngine;
using System;
using System.Collections.Generic;

namespace library.data {

	public class SystemParameters {

		private static Dictionary<string, string> properties = new Dictionary<string, string>();
		private static Dictionary<string, string[]> propertieArrays = new Dictionary<string, string[]>();

		public SystemParameters() {

		}

		/// <summary>
		/// Later calls overwrite earlier values for the same key.
		/// </summary>
		public static void setProperty(string key, string value) {
			if (properties.ContainsKey(key)) {
				properties[key] = value;
			} else {
				properties.Add(key, value);
			}
		}

		public static void setPropertyArray(string key, string[] value) {
			if (propertieArrays.ContainsKey(key)) {
				propertieArrays[key] = value;
			} else {
				propertieArrays.Add(key, value);
			}
		}

		/// <summary>
		/// With no install id the session id falls back to a fixed value.
		/// </summary>
		public static string getSessionId() {
			string installId = getInstallId();

			if (installId == null) {
				return "test1111";
			} else {
				return "test" + installId;
			}
		}

		/// <summary>
		/// Reachability only says a network route exists, not that the endpoint answers.
		/// </summary>
		public static bool isOnline() {
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public static string getInstallId() {
			return SystemInfo.deviceUniqueIdentifier;
		}

		public static string getDeviceId() {
			return SystemInfo.deviceUniqueIdentifier;
		}

		public static bool isDebug() {
            return false;
		}

		public static int getPlatformId() {
			return 1;
		}

		/// <summary>
		/// Int32.Parse throws if the game_id property is set to a non-numeric value.
		/// </summary>
		public static int getGameId() {
			return Int32.Parse(SystemParameters.getProperty("game_id", "0"));
		}

		/**
	 * Return an environment property parameter.
	 *
	 * @param key The name identifier for the property.
	 * @param defaultVal The default value to use if the property does not exist.
	 * @return String The property value, or the default value if the property does not exist.
	 */
		public static string getProperty(string key, string defaultVal = null) {
			string val = defaultVal;
			
			if (properties.ContainsKey(key)) {
				val = properties[key];
			}
			
			return val;
		}
		
		/**
		 * Return an environment property parameter.
		 * 
		 * @param key The name identifier for the property.
		 * @return String The property value, or null if the property does not exist.
		 */
		public static string[] getPropertyArray(string key) {
			string[] val = null;
			
			if (propertieArrays.ContainsKey(key)) {
				val = propertieArrays[key];
			}
			
			return val;
		}

		#region Load Config Information

		/// <summary>
		/// The buildinfo resource holds comma-separated fields in order timestamp, revision, path;
		/// an unknown key, a missing file or too few fields returns an empty string.
		/// </summary>
		public static string getBuildInfo(string key) {
			try {
				TextAsset buildinfoFile = Resources.Load("buildinfo") as TextAsset;
				string contents = buildinfoFile.text;
				
				string[] bits = contents.Split(',');

				switch (key) {
					case "timestamp": {
						return bits[0].Trim();
					}
					case "revision": {
						return bits[1].Trim();
					}
					case "path": {
						return bits[2].Trim();
					}
					default: {
						break;
					}
				}	
				
			} catch(Exception ex) {
                Debug.LogError("error: "+ ex);
			}
			
			return string.Empty;
		}

		#endregion

	}

}
