/*
 * Holds per-player A/B test settings parsed from a dictionary keyed by test name. init builds a
 * Test for each entry. It decides whether the test is active from the account creation time, date
 * windows and the player's hashed group, and it works out which segment the player falls into.
 * Tests whose platform is anything other than mobile are dropped. The static getters then read a
 * field from a test's data, picking the element at the player's segment when the field holds a
 * list. init must run before any getter, because tests stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using library.data;

namespace library.data {
	public class TestHandler {
		private class  Test {

			public string name;
			public string description;
			public int control;

			public bool active;
			public int segment;
			public int segments;

			public Dictionary<string, System.Object> data;
			public Dictionary<string, System.Object> triggers;
			public Dictionary<string, System.Object> tracking;
		}

		/// <summary>
		/// Null until init runs; each call to init replaces it with a new dictionary.
		/// </summary>
		private static Dictionary<string, TestHandler.Test> tests;

		public TestHandler() {

		}

		/// <summary>
		/// accountCreated is compared with the parsed test dates as Unix seconds.
		/// </summary>
		public static void init(int accountCreated, Dictionary<string, System.Object> data) {
			tests = new Dictionary<string, TestHandler.Test>();
			
			foreach (string testName in data.Keys) {
				TestHandler.Test test = new TestHandler.Test();
				test.name = testName;
				
				System.Object testCase = data[testName];
				Dictionary<string, System.Object> obj = (Dictionary<string, System.Object>)testCase;
				
				test.description = (string)obj["description"];
				test.control = System.Convert.ToInt32(obj["control"]);
				// The segment starts at the control index; a segment entry overrides it, and an
				// exclusion resets it to control.
				test.segment = test.control;
				
				// by default all tests are ACTIVE
				bool active = true;
				
				if (obj.ContainsKey("active")) {
					active = (bool)obj["active"];
				}
				
				// if test is after account had been created
				if (active && obj.ContainsKey("after")) {
					string after = (string)obj["after"];
					
					int unixAfter = getUnixTime(after);
					if (accountCreated < unixAfter) {
						active = false;
					}
				}
				
				// if test is before account had been created
				if (active && obj.ContainsKey("before")) {
					string before = (string)obj["before"];
					
					int unixBefore = getUnixTime(before);
					if (unixBefore < accountCreated) {
						active = false;
					}
				}

				// if the player group is pertinent to the test groups
				if (active && obj.ContainsKey ("groups")) {
					// The group depends only on the device ID, so a device lands in the same group
					// on every run.
					int playerGroup = getPlayerGroup();

					System.Collections.IList groups = (System.Collections.IList) obj ["groups"];

					bool inGroup = false;
					for (int i = 0; i < groups.Count; i++) {
						if (System.Convert.ToInt32(groups[i]) == playerGroup) {
							inGroup = true;
							break;
						}
					}

					// player not assigned to group that matches
					if (!inGroup) {
						active = false;
					}
				}
				
				// The segment is set even for inactive tests, and the getters do not check active,
				// so an inactive test still serves data at this segment.
				if (obj.ContainsKey("segment")) {
					test.segment = System.Convert.ToInt32(obj["segment"]);
				}
				
				if (obj.ContainsKey("exclude")) {
					int unixExclude = 0;
					
					string exclude = (string)obj["exclude"];
					// The value auto makes the exclusion date equal to the after date.
					if (exclude.Equals("auto")) {
						unixExclude = getUnixTime((string)obj["after"]);
					} else {
						unixExclude = getUnixTime((string)obj["exclude"]);
					}
					
					// Accounts created before the exclusion date get the control segment, and the
					// test becomes inactive.
					if (accountCreated < unixExclude) {
						test.segment = test.control;
						active = false;
					}
				}
				test.active = active;
				
				if (obj.ContainsKey("data")) {
					Dictionary<string, System.Object> testData = (Dictionary<string, System.Object>)obj["data"];
					
					// segments is the length of the longest list among the data values, and scalar
					// values do not count; for example, data {a:[1,2,3], b:5} gives 3.
					int segments = 0;
					foreach(KeyValuePair<string, System.Object> pair in testData) {
						if (pair.Value != null && pair.Value is List<System.Object>) {
							if (segments < ((List<System.Object>)pair.Value).Count) {
								segments = ((List<System.Object>)pair.Value).Count;
							}
						}
					}
					test.data = testData;
					test.segments = segments;
				}
				
				if (obj.ContainsKey("tracking")) {
					test.tracking = (Dictionary<string, System.Object>)obj["tracking"];
				}
				
				if (obj.ContainsKey("trigger")) {
					test.triggers = (Dictionary<string, System.Object>)obj["trigger"];
				}

				bool passesPlatformTest = true;
				
				// check the test is relevant to the correct platform
				if (obj.ContainsKey ("platform")) {
					string platform = (string)obj ["platform"];

					// Only the exact string mobile passes; any other platform value keeps the test
					// out of tests entirely.
					if (!platform.Equals ("mobile")) {
						passesPlatformTest = false;
					}
				}

				if (passesPlatformTest) {
					tests.Add(testName, test);
				}
			}
		}
		
		/**
		 * Convert dates to unix time, FORMAT = yyyy-MM-dd HH:mm or yyyy-MM-dd
		 * eg 2013-01-18 11:00
		 */
		static int getUnixTime(string time) {
			DateTime dateTime = DateTime.UtcNow;
			
			// Parses with the en-US culture in either format; text that fails to parse returns 0.
			bool result = DateTime.TryParseExact(time, new string[] {"yyyy-MM-dd HH:mm", "yyyy-MM-dd"}, new CultureInfo("en-US"), DateTimeStyles.None, out dateTime);
			
			if (result) {
				DateTime orig = new DateTime(1970, 1, 1, 0, 0, 0, dateTime.Kind);
				TimeSpan diff = dateTime - orig;
				// The total seconds are converted to a long and then narrowed to int.
				int converted = (int)Convert.ToInt64(diff.TotalSeconds);
				
				return converted;
			}
			
			return 0;
		}

		// goal - 10 groups (0 - 9)
		private static int getPlayerGroup() {
			string deviceId = SystemParameters.getDeviceId ();

			ulong hash = CalculateHash (deviceId);

			// The remainder of the unsigned hash modulo 10 gives a group from 0 to 9.
			return ((int)(hash % 10ul));
		}

		private static ulong CalculateHash(string read)
		{
			// Adds each character, then multiplies the running total; overflow wraps modulo 2^64
			// in the default unchecked context.
			ulong hashedValue = 3074457345618258791ul;
			for(int i=0; i<read.Length; i++)
			{
				hashedValue += read[i];
				hashedValue *= 3074457345618258799ul;
			}
			return hashedValue;
		}

		public static bool testPresent(string testName) {
			return tests.ContainsKey(testName);
		}

		/// <summary>
		/// Returns false for unknown tests and for tests without a data entry.
		/// </summary>
		public static bool hasField(string testName, string field) {
			if (!testPresent(testName)) {
				return false;
			}

			TestHandler.Test test = tests[testName];
			
			if (test.data == null) {
				return false;
			}
			
			return test.data.ContainsKey(field);
		}

		#region Getters
		public static object getObject(string testName, string field) {
			if (hasField(testName, field)) {
				TestHandler.Test test = tests[testName];
				List<System.Object> values = test.data[field] as List<System.Object>;
				
				// a single value serves every segment
				if (values == null) {
					return test.data[field];
				}
				
				// A segment beyond the end of a shorter list throws ArgumentOutOfRangeException.
				return values[test.segment];
			}
			
			return null;
		}

		public static List<System.Object> getList(string testName, string field) {
			if (hasField(testName, field)) {
				object tmp = getObject(testName, field);
				
				// The cast throws InvalidCastException when the chosen value is not a list.
				return (List<System.Object>)tmp;
			}
			
			return null;
		}
		
		public static int getInt(string testName, string field) {
			if (hasField(testName, field)) {
				System.Object tmp = getObject(testName, field);
				
				// A null value converts to 0.
				return System.Convert.ToInt32(tmp);
			}
			
			return 0;
		}
		
		public static bool getBoolean(string testName, string field) {
			if (hasField(testName, field)) {
				System.Object tmp = getObject(testName, field);
				
				// String values convert only from the text true or false, in any letter case.
				return System.Convert.ToBoolean(tmp);
			}
			
			return false;
		}
		
		
		public static string getString(string testName, string field) {
			if (hasField(testName, field)) {
				System.Object tmp = getObject(testName, field);
				
				return System.Convert.ToString(tmp);
			}
			
			return null;
		}

		public static Array getArray(string testName, string field) {
			if (hasField(testName, field)) {
				object tmp = getObject(testName, field);
					
				// A list value becomes an object array; any other value is cast directly and
				// throws unless it is already an array.
				if (tmp is List<System.Object>) {
					return ((List<System.Object>)tmp).ToArray();
				}
				return (Array)tmp;
			}
			
			return null;
		}
		#endregion

		public static void onEvent(string category, string action, string label, double value) {

		}
	}
}
