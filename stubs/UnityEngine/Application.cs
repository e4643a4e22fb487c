// Stand-in for Unity's engine (UnityEngine): the application, the device, preferences, randomness
// and the log, as the game's scripts use them, answered from this machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform {
		IPhonePlayer,
		Android
	}

	public enum NetworkReachability {
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application {
		/// <summary>
		/// Reachable unless a test takes the network away.
		/// </summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static bool isPlaying {
			get { return true; }
		}

		public static RuntimePlatform platform {
			get { return RuntimePlatform.Android; }
		}

		public static string persistentDataPath {
			get { return Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "persistent")).FullName; }
		}

		/// <summary>
		/// There is no web page here to run the call, so it is written out.
		/// </summary>
		public static void ExternalCall(string functionName, params object[] args) {
			Debug.Log("ExternalCall: " + functionName + (args.Length > 0 ? " " + string.Join(", ", args) : string.Empty));
		}
	}

	public static class SystemInfo {
		private static readonly string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;

		public static string deviceUniqueIdentifier {
			get { return machineId; }
		}
	}

	public static class PlayerPrefs {
		private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue = 0) {
			return ints.TryGetValue(key, out int value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) {
			ints[key] = value;
		}
	}

	public static class Random {
		private static readonly System.Random generator = new System.Random();

		public static int Range(int min, int max) {
			return generator.Next(min, max);
		}
	}

	public static class Debug {
		public static bool isDebugBuild {
			get { return false; }
		}

		public static void Log(object message) {
			Console.WriteLine(message);
		}

		public static void LogWarning(object message) {
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}
	}
}
