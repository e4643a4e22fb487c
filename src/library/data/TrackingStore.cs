using System;
using System.Collections.Generic;

using UnityEngine;

namespace library.data {
	/// <summary>
	/// Static per-player counters; booleans are stored as 0 or 1.
	/// </summary>
	public class TrackingStore {
		private static Dictionary<string, int> tracking = null;
		public static bool loaded = false;

		public TrackingStore() {
			throw new System.InvalidOperationException("Tracking store is a static class");
		}

		public static bool getBoolean(string name) {
			return getCounter(name, 0, false) != 0;
		}
		
		/**
	 * Does this particlar tracking key exist.
	 *
	 * @param key
	 * @return
	 */
		private static bool hasTracking(string key) {
			return tracking.ContainsKey(key);
		}
		
		/**
	 * Gets a counter from the tracking object. Specify a default value to use if the
	 * counter is missing. You can also set wether or not you want to store a default value
	 * in the tracking object.
	 *
	 * @param name The name of the tracker.
	 * @param defaultVal The default value if the tracker doesn't exist already.
	 * @param storeDefault Boolean to set if you want to store the default if the tracker doesn't exist.
	 * @return
	 */
		public static int getCounter(string name, int defaultVal = 0, bool storeDefault = false) {

			// Before load or reset, every read returns 0, ignoring defaultVal.
			if (!loaded) {
				Debug.Log("cannot read values from trackingstore before it has been loaded");
				return 0;
			}
			if (!hasTracking(name)) {

				// A default of 0 is never stored, since a missing counter already reads as 0.
				if (defaultVal != 0) {
					if (storeDefault) {
						setCounter(name, defaultVal, false);
					}
				} 

				return defaultVal; 
			}  
			
			return tracking[name];
		}
		
		/**
	 * Sets the value of a tracker in the tracking store.
	 *
	 * @param name
	 * @param val
	 * @param isPurchase
	 * @return
	 */
		public static int setCounter(string name, int val, bool isPurchase=false) {

			// Writes before load are dropped, except purchases, which are kept for
			// restorePurchaseData.
			if (tracking == null) {
				if (!loaded && isPurchase) { 
					Debug.Log("RESTORE PURCHASE:  "+name);
					purchasedData[name] = val;	
				}
				return val; //bail out
			}
			
			tracking[name] = val;
			
			return val;
		}

		static Dictionary<string, int> purchasedData = new Dictionary<string, int>();

		/**
	 * Incremen the value by a given amount and store it in the tracking object.
	 *
	 * @param name
	 * @param val
	 * @param isPurchase
	 * @return the incremented value
	 */
		public static int incrementCounter(string name, int val = 1, bool isPurchase=false) {
			// Before loading this reads 0, so a restored purchase is held as val rather than added
			// to a stored count.
			return setCounter(name, getCounter(name) + val, isPurchase);
		}
		
		/**
	 * Sets a boolean in the tracking store.
	 *
	 * @param name
	 * @param val
	 * @param isPurchase
	 */
		public static void setBool(string name, bool val, bool isPurchase=false) {
			int tmp = 0;
			
			if (val) {
				tmp = 1;
			}
			
			setCounter(name, tmp, isPurchase);
		}
		
		/**
	 * Gets the boolean from the tracking store, using a default value if tracker doesn't exist.
	 *
	 * @param name
	 * @return the value
	 */
		public static bool getBool(string name) {
			return getCounter(name) != 0;
		}
		
		/**
	 * Load the data into the store.
	 *
	 * @param data
	 */
		public static void load(Dictionary<string, System.Object> data) {
			reset();
			
			if (data == null) {
				return;
			}

			foreach (var pair in data) {
				tracking[pair.Key] = int.Parse(pair.Value.ToString());
			}
		}

		/// <summary>
		/// Call after load, since it overwrites loaded values with purchases captured earlier and
		/// then clears them.
		/// </summary>
		public static void restorePurchaseData() {
			if (purchasedData != null) { 
				if (purchasedData.Count > 0) {
					Debug.Log("### PURCHASE DATA:");
					foreach (var pair in purchasedData) {
						tracking[pair.Key] = pair.Value;
						Debug.Log ("### PURCHASE:  "+ pair.Key);
						Debug.Log ("### Value:"+ tracking[pair.Key]);
					}
					purchasedData = new Dictionary<string, int>();
				}
			}
		}

		/**
	 * Create a flat map of the store.
	 *
	 * @param modified
	 * @return
	 */
		public static Dictionary<string, object> save(bool modified) {
			
			Dictionary<string, object> map = new Dictionary<string, object>();

			if (tracking != null) {
				foreach(var pair in tracking) {
					map[pair.Key] = pair.Value;
				}
			} else {
				Debug.Log ("Missing Tracking Store");
			}
			
			return map;
		}

		public static void reset() {
			tracking = new Dictionary<string, int>();
			loaded = true;
		}

	}
}
