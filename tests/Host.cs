using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// the scripts share static singletons, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
	/// <summary>
	/// Unity's part in the tests: frames of the player loop, and what the scripts log.
	/// </summary>
	static class Host {
		private static StringWriter log = new StringWriter();

		/// <summary>
		/// What the scripts write through Debug.Log while the action runs.
		/// </summary>
		public static string Capture(Action action) {
			TextWriter console = Console.Out;
			log = new StringWriter();
			Console.SetOut(log);
			try {
				action();
			} finally {
				Console.SetOut(console);
			}
			return log.ToString();
		}

		public static string Logged {
			get { return log.ToString(); }
		}

		public static void Frames(int count) {
			for (int i = 0; i < count; i++) {
				PlayerLoop.RunFrame();
			}
		}

		/// <summary>
		/// Runs frames until the condition holds; downloads finish in the background.
		/// </summary>
		public static void RunUntil(Func<bool> condition) {
			for (int i = 0; i < 500 && !condition(); i++) {
				PlayerLoop.RunFrame();
				Thread.Sleep(10);
			}
			Assert.True(condition());
		}

		/// <summary>
		/// Runs the action on a system whose culture is the one named, e.g. de-DE with its decimal comma.
		/// </summary>
		public static void InCulture(string name, Action action) {
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo(name);
			try {
				action();
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
		}

		public static Dictionary<string, object> Map(params object[] pairs) {
			Dictionary<string, object> map = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2) {
				map[(string)pairs[i]] = pairs[i + 1];
			}
			return map;
		}

		public static string Resource(string path) {
			return Path.Combine(AppContext.BaseDirectory, "Resources", path);
		}
	}
}
