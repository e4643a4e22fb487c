/*
 * Checks the data layer: JSON round trips, system parameters, which test values a segment gets,
 * the tracking store around a load, and the two event loggers. Their state is static, so tests
 * reset or redirect it through reflection and rely on Host running them one at a time. The Kinesis
 * test posts to a real loopback HTTP listener while the player loop runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using library.data;
using UnityEngine;
using Xunit;
using static Tests.Host;

namespace Tests {
	public class DataTests {
		[Fact]
		public void JsonSerialiserRoundTripsNestedData() {
			JsonSerialiser json = new JsonSerialiser();
			// Numbers are given as long and double because deserialise returns those types. Nulls,
			// and a list holding a nested map, must survive both the text path and the byte path.
			Dictionary<string, object> data = Map("name", "forest", "count", 3L, "ratio", 0.5, "on", true, "none", null,
				"list", new List<object> { 1L, "a", Map("deep", false) });

			Assert.Equal(data, json.deserialise(json.serialise(data)));
			Assert.Equal(data, json.deserialiseBytes(json.serialiseToBytes(data)));
			// Only a top-level object is accepted: an array or text that is not JSON gives null.
			Assert.Null(json.deserialise("[1, 2]"));
			Assert.Null(json.deserialise("not json"));
		}

		[Fact]
		public void SystemParametersHoldPropertiesAndBuildInfo() {
			// The later setting wins for both properties and arrays. getGameId parses the stored
			// text, so it reads 12.
			SystemParameters.setProperty("game_id", "7");
			SystemParameters.setProperty("game_id", "12");
			SystemParameters.setPropertyArray("skus", new[] { "a" });
			SystemParameters.setPropertyArray("skus", new[] { "b", "c" });

			Assert.Equal(12, SystemParameters.getGameId());
			Assert.Equal(new[] { "b", "c" }, SystemParameters.getPropertyArray("skus"));
			Assert.Null(SystemParameters.getPropertyArray("none"));
			Assert.Equal("fallback", SystemParameters.getProperty("none", "fallback"));
			Assert.Equal("test" + SystemInfo.deviceUniqueIdentifier, SystemParameters.getSessionId());
			// Online follows internetReachability, and a carrier data network counts as online.
			Application.internetReachability = NetworkReachability.NotReachable;
			Assert.False(SystemParameters.isOnline());
			Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
			Assert.True(SystemParameters.isOnline());

			string[] build = File.ReadAllText(Resource("buildinfo.txt")).Split(',');
			Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", SystemParameters.getBuildInfo("timestamp"));
			Assert.Equal(build[1].Trim(), SystemParameters.getBuildInfo("revision"));
			Assert.EndsWith("src", SystemParameters.getBuildInfo("path"));
			Assert.Equal(string.Empty, SystemParameters.getBuildInfo("version"));
		}

		/// <summary>
		/// Builds one test table entry with control 0 and segment 1; more must end in a comma and a
		/// space. label is a plain value, while name, size, big and prices are arrays. The asserts
		/// read index 1 ("blue", 2, true, [3, 4]) from tests that serve it, and index 0 ("red")
		/// otherwise.
		/// </summary>
		private static string test(string name, string more) {
			return "\"" + name + "\": {\"description\": \"a test\", \"control\": 0, \"segment\": 1, " + more +
				"\"data\": {\"label\": \"plain\", \"name\": [\"red\", \"blue\"], \"size\": [1, 2], \"big\": [false, true], \"prices\": [[1, 2], [3, 4]]}}";
		}

		/// <summary>
		/// Reads one test's active flag from TestHandler's private static table by reflection.
		/// </summary>
		private static bool active(string testName) {
			object test = ((System.Collections.IDictionary)typeof(TestHandler).GetField("tests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[testName];
			return (bool)test.GetType().GetField("active").GetValue(test);
		}

		[Fact]
		public void TestHandlerServesTheSegmentsValue() {
			int created = 1600000000;
			TestHandler.init(created, new JsonSerialiser().deserialise("{" + string.Join(", ",
				test("nogroup", "\"groups\": [], "),
				test("colour", "\"after\": \"2000-01-01\", \"groups\": [0, 1, 2, 3, 4, 5, 6, 7, 8, 9], \"platform\": \"mobile\", "),
				test("later", "\"after\": \"2030-01-01\", "),
				test("inactive", "\"before\": \"2000-01-01 10:30\", "),
				test("excluded", "\"exclude\": \"2030-01-01\", "),
				test("auto", "\"after\": \"2000-01-01\", \"exclude\": \"auto\", "),
				test("web", "\"platform\": \"web\", ")) + "}"));

			// An empty group list leaves a test inactive, and groups 0 to 9 make colour active. An
			// after value still ahead keeps later inactive.
			Assert.False(active("nogroup"));
			Assert.True(active("colour"));
			Assert.False(active("later"));
			Assert.Equal("blue", TestHandler.getString("colour", "name"));
			Assert.Equal("plain", TestHandler.getString("colour", "label"));
			Assert.Equal(2, TestHandler.getInt("colour", "size"));
			Assert.True(TestHandler.getBoolean("colour", "big"));
			Assert.Equal(new object[] { 3L, 4L }, TestHandler.getArray("colour", "prices"));
			// inactive, whose before value is past, still serves index 1, and so does auto.
			// excluded, with an exclude value ahead, gets index 0.
			Assert.Equal("blue", TestHandler.getObject("inactive", "name"));
			Assert.Equal("red", TestHandler.getString("excluded", "name"));
			Assert.Equal("blue", TestHandler.getString("auto", "name"));
			// A web test is not present here, so its int reads 0. A missing field gives null.
			Assert.False(TestHandler.testPresent("web"));
			Assert.False(TestHandler.hasField("colour", "none"));
			Assert.Null(TestHandler.getString("colour", "none"));
			Assert.Equal(0, TestHandler.getInt("web", "size"));
		}

		internal static void freshTrackingStore() {
			typeof(TrackingStore).GetField("tracking", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			TrackingStore.loaded = false;
		}

		[Fact]
		public void TrackingStoreCountsAfterLoadAndRestoresPurchases() {
			freshTrackingStore();
			Assert.Equal(0, TrackingStore.getCounter("coins", 5));
			TrackingStore.setCounter("coins", 9);
			TrackingStore.incrementCounter("gems", 3, true);

			// The loaded map replaces the earlier set of 9, and gems is parsed from the text "1".
			TrackingStore.load(Map("coins", 4L, "gems", "1", "tutorial", 1));
			Assert.Equal(4, TrackingStore.getCounter("coins"));
			Assert.Equal(1, TrackingStore.getCounter("gems"));
			// Restoring brings back the flagged increment: gems becomes 3, the 0 + 3 it reached
			// before the load.
			TrackingStore.restorePurchaseData();
			Assert.Equal(3, TrackingStore.getCounter("gems"));
			Assert.True(TrackingStore.getBool("tutorial"));
			TrackingStore.setBool("tutorial", false);
			Assert.False(TrackingStore.getBoolean("tutorial"));
			// incrementCounter returns the new value, 4 + 2 = 6. A default read with true is
			// stored, as lives shows; without it the default is only returned, as keys shows.
			Assert.Equal(6, TrackingStore.incrementCounter("coins", 2));
			Assert.Equal(7, TrackingStore.getCounter("lives", 7, true));
			Assert.Equal(8, TrackingStore.getCounter("keys", 8));

			// save gives ints rather than the loaded longs, and it writes false as 0.
			Dictionary<string, object> saved = TrackingStore.save(true);
			Assert.Equal(Map("coins", 6, "gems", 3, "tutorial", 0, "lives", 7), saved);
		}

		/// <summary>
		/// An event endpoint on this machine that answers each request only when let.
		/// </summary>
		private sealed class EventEndpoint : IDisposable {
			private readonly HttpListener listener = new HttpListener();
			public readonly List<string> received = new List<string>();
			/// <summary>
			/// Each request stays open until the test releases one permit for it.
			/// </summary>
			public readonly SemaphoreSlim answer = new SemaphoreSlim(0);
			public readonly string url;

			public EventEndpoint() {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				url = root + "common/event";
				listener.Prefixes.Add(root);
				listener.Start();
				Task.Run(() => {
					while (true) {
						HttpListenerContext context = listener.GetContext();
						string body = new StreamReader(context.Request.InputStream).ReadToEnd();
						lock (received) {
							received.Add(context.Request.HttpMethod + " " + context.Request.ContentType + " " + body);
						}
						answer.Wait();
						context.Response.Close();
					}
				});
			}

			public int count {
				get { lock (received) { return received.Count; } }
			}

			public void Dispose() {
				answer.Release(10);
				listener.Close();
			}
		}

		[Fact]
		public void KinesisPostsEachEventAsJsonOneAtATime() {
			using (EventEndpoint endpoint = new EventEndpoint()) {
				LogActionsKinesis log = LogActionsKinesis.Instance;
				typeof(LogActionsKinesis).GetField("url", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(log, endpoint.url);
				log.Surrogate = new GameObject().AddComponent<GameWindow>();
				SystemParameters.setProperty("game_id", "12");

				log.logEvent("shop", "buy", "sword", 2);
				log.logEvent("shop", "sell");
				// The second post waits for the first to be answered: five frames and 50 ms leave
				// the count at 1. One release then lets the second post through.
				RunUntil(() => endpoint.count == 1);
				Frames(5);
				Thread.Sleep(50);
				Assert.Equal(1, endpoint.count);
				endpoint.answer.Release();
				RunUntil(() => endpoint.count == 2);

				Assert.StartsWith("POST application/json {", endpoint.received[0]);
				// "POST application/json " is 22 characters, so the rest is the body.
				Dictionary<string, object> first = new JsonSerialiser().deserialise(endpoint.received[0].Substring(22));
				// uid is the lower-case hex SHA-1 of the device identifier.
				string device = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier))).ToLower();
				Assert.Matches("^[0-9a-f]{40}$", (string)first["sid"]);
				Assert.Equal(Map("uid", device, "sid", first["sid"], "act", "buy", "value", 2L, "game", 12L, "label", "sword",
					"category", "shop", "debug", false, "action", "event", "platform", 1L), first);
				// When left out, the label is sent as null and the value as 0, in compact JSON.
				Assert.Contains("\"act\":\"sell\",\"value\":0,\"game\":12,\"label\":null", endpoint.received[1]);

				// Answers the second post. After setFacebookInfo the given ids are sent, and the
				// event logged while offline is not the next one to arrive.
				endpoint.answer.Release();
				log.setFacebookInfo("fb1", "s1");
				Application.internetReachability = NetworkReachability.NotReachable;
				log.logEvent("shop", "offline");
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				log.logEvent("shop", "online");
				RunUntil(() => endpoint.count == 3);
				Assert.Contains("{\"uid\":\"fb1\",\"sid\":\"s1\",\"act\":\"online\"", endpoint.received[2]);
			}
		}

		[Fact]
		public void GoogleAnalyticsSendsNothing() {
			// The WWW stub logs each request, so a log with no WWW line means no request was made.
			IEventLogger analytics = new LogActionsGoogleAnalytics();
			Assert.DoesNotContain("WWW", Capture(() => analytics.logEvent("shop", "buy", "sword", 1)));
		}
	}
}
