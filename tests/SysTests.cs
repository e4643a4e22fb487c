/*
 * Tests three system services. GameHandler.nativeCallback splits "cmd#data" strings and passes
 * them to listeners registered on the EventHandler singleton. Assets registers sprites, audio,
 * prefabs, spine data and particles from Resources, asset bundles and raw bytes, and also reads
 * JSON and CSV. AppNotifications queues notifications, sends native schedule and cancel calls, and
 * saves the queue to disk. Listener records each event it receives, and Intruder is a serializable
 * type whose instance is written to the notification file so that loading it fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using library.game;
using library.sys;
using library.util.PDTime;
using UnityEngine;
using Xunit;
using static Tests.Host;
using EventHandler = library.sys.EventHandler;

namespace Tests {
	/// <summary>
	/// A listener as the game registers one.
	/// </summary>
	class Listener : IEventListener {
		/// <summary>
		/// Each entry is "cmd=data", with a null data written as the text "null".
		/// </summary>
		public readonly List<string> heard = new List<string>();

		public void handleEvent(string cmd, string data) {
			heard.Add(cmd + "=" + (data ?? "null"));
		}
	}

	[Serializable]
	class Intruder {
	}

	public class SysTests {
		[Fact]
		public void NativeCallbacksReachTheirListeners() {
			GameHandler game = new GameObject().AddComponent<GameHandler>();
			EventHandler events = EventHandler.getInstance();
			Listener first = new Listener();
			Listener second = new Listener();
			// A listener registered twice for the same command still hears each event once.
			events.registerNativeCallback("buy", first);
			events.registerNativeCallback("buy", first);
			events.registerNativeCallback("buy", second);
			events.registerNativeCallback("quit", first);

			// Only the field after the first separator reaches the listener ("sword"). Input with
			// no separator, or null input, reaches no one.
			game.nativeCallback("buy#sword#ignored");
			game.nativeCallback("quit#null");
			game.nativeCallback("no separator");
			game.nativeCallback(null);
			// Unregistering by command removes just that pairing. unregisterCallbackObject removes
			// the listener from every command.
			events.unregisterNativeCallback("buy", second);
			game.nativeCallback("buy#shield");
			events.unregisterCallbackObject(first);
			game.nativeCallback("buy#bow");

			Assert.Equal(new[] { "buy=sword", "quit=null", "buy=shield" }, first.heard);
			Assert.Equal(new[] { "buy=sword" }, second.heard);
			// Direct construction of EventHandler throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => new EventHandler());
		}

		[Fact]
		public void AssetsRegisterResourcesBundlesAndExternals() {
			Assets assets = new Assets();
			assets.loadLocalSpriteSheet("art");
			assets.loadLocalAudioClip("sound");
			assets.loadLocalPrefabs("prefabs");
			assets.loadLocalSpineAssets("spine");
			assets.loadLocalParticles("prefabs");
			Assert.Equal("hero", assets.getSpriteSheet(null, "hero").Single().name);
			// addSpriteSheet adds to an existing sheet name instead of replacing it, so "hero"
			// then holds hero and coin.
			assets.addSpriteSheet("hero", assets.getSpriteSheet(null, "coin"));
			Assert.Equal(new[] { "hero", "coin" }, assets.getSpriteSheet(null, "hero").Select(s => s.name));
			Assert.NotNull(assets.getAudioClip("click"));
			Assert.NotNull(assets.getPrefab("door"));
			Assert.NotNull(assets.getParticle("door"));
			// Spine data is keyed by names such as heroSkeletonData, while "hero.atlas" is not
			// found.
			Assert.Equal("skeleton", ((TextAsset)assets.getSpineData("heroSkeletonData")).text);
			Assert.Null(assets.getSpineData("hero.atlas"));
			// The overloads that take loaded arrays register the same names as the folder
			// overloads.
			Assets fromArrays = new Assets();
			fromArrays.loadLocalSpriteSheet(Resources.LoadAll<Sprite>("art"));
			fromArrays.loadLocalAudioClip(Resources.LoadAll<AudioClip>("sound"));
			fromArrays.loadLocalPrefabs(Resources.LoadAll<GameObject>("prefabs"));
			fromArrays.loadLocalSpineAssets(Resources.LoadAll("spine"));
			fromArrays.loadLocalParticles(Resources.LoadAll("prefabs"));
			Assert.Equal("coin", fromArrays.getSpriteSheet(null, "coin").Single().name);
			Assert.NotNull(fromArrays.getAudioClip("click"));
			Assert.NotNull(fromArrays.getPrefab("door"));
			Assert.NotNull(fromArrays.getSpineData("heroSkeletonData"));
			Assert.NotNull(fromArrays.getParticle("door"));

			AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "Bundles", "ui"));
			assets.registerBundle(bundle);
			assets.loadBundleSpriteSheet(bundle);
			assets.loadBundleAudioClip(bundle);
			assets.loadBundlePrefabs(bundle);
			assets.loadBundleSpineAssets(bundle);
			assets.loadBundleParticles(bundle);
			// Bundle assets are found under the bundle's name "ui".
			Assert.Equal(40, assets.getSpriteSheet("ui", "button")[0].texture.width);
			Assert.NotNull(assets.getAudioClip("tap"));
			Assert.NotNull(assets.getPrefab("panel"));
			Assert.NotNull(assets.getSpineData("bossSkeletonData"));
			Assert.NotNull(assets.getParticle("panel"));
			Assert.Equal("hello", assets.getString("greeting", "ui"));
			Assert.Equal(20, assets.getTexture2D("button", "ui").height);
			Assert.Equal("hero", assets.getTexture2D("art/hero").name);
			Assert.NotNull(assets.getGameObject("panel", "ui"));
			Assert.IsType<Sprite>(assets.loadObject("button", "ui", typeof(Sprite), 0));
			Assert.Single(assets.loadObjects("button", "ui", typeof(Texture2D)));
			Assert.Equal(2, assets.loadObjects("art", null, typeof(Texture2D)).Length);
			// A lookup in an unknown bundle returns null from loadObject, but loadObjects throws.
			Assert.Null(assets.loadObject("greeting", "other", typeof(TextAsset)));
			Assert.Throws<NullReferenceException>(() => assets.loadObjects("greeting", "other", typeof(TextAsset)));

			// Raw bytes are registered under the bundle name "external". loadObjects returns null
			// for that name.
			assets.registerExternal("blob", new byte[] { 1, 2 });
			Assert.Equal(new byte[] { 1, 2 }, assets.getBytes("blob", "external"));
			Assert.Null(assets.loadObjects("blob", "external", typeof(object)));
			assets.unloadAllExternals();
			Assert.Null(assets.getBytes("blob", "external"));
			// unloadAllBundles also unloads the bundle itself, so loading straight from it
			// afterwards returns null.
			assets.unloadAllBundles();
			Assert.False(assets.hasAssetBundle("ui"));
			Assert.Null(bundle.LoadAsset("greeting", typeof(TextAsset)));

			Texture2D texture = assets.getDefaultTexture();
			// The default texture is 32 by 32 pixels, all of them opaque magenta. A new Assets
			// instance uses that same texture for its default sprite.
			Assert.Equal(32 * 32, texture.GetPixels().Count(c => c.r == 1 && c.g == 0 && c.b == 1 && c.a == 1));
			Assert.Same(texture, new Assets().getDefaultSprite().texture);
		}

		[Fact]
		public void AssetsReadJsonAndCsv() {
			Assets assets = new Assets();
			Dictionary<string, object> levels = assets.getJson("data/levels");
			Assert.Equal("forest", levels["name"]);
			// JSON is cached and the same instance is returned, unless the third argument is
			// false. data/empty comes back as a new instance every time. A missing file gives an
			// empty dictionary.
			Assert.Same(levels, assets.getJson("data/levels"));
			Assert.NotSame(levels, assets.getJson("data/levels", null, false));
			Assert.NotSame(assets.getJson("data/empty"), assets.getJson("data/empty"));
			Assert.Empty(assets.getJson("data/missing"));

			// Each CSV line becomes one array of fields. With false, 2 rows come back instead of
			// 3. A missing file gives null.
			Assert.Equal(new[] { new[] { "id", "name" }, new[] { "1", "door" }, new[] { "2", "key" } }, assets.getCsv("data/table", null));
			Assert.Equal(2, assets.getCsv("data/table", null, false).Count);
			Assert.Null(assets.getCsv("data/missing", null));

			// Each row is keyed by header name and cells missing from a row are null. A missing
			// file gives null.
			List<Dictionary<string, object>> weights = assets.getCSVVector("weights", "weights.csv");
			Assert.Equal(new object[] { "ask_lives", "split" }, weights.Select(row => row["object"]));
			Assert.Equal("5", weights[0]["B"]);
			Assert.Null(weights[0]["C"]);
			Assert.Null(assets.getCSVVector("missing", "missing.csv"));
		}

		[Fact]
		public void NotificationsQueueSaveAndCallTheNativeManager() {
			string saved = Path.Combine(Application.persistentDataPath, "notif.dat");
			// Deletes the saved queue so the test starts with no file.
			File.Delete(saved);
			AppNotifications notifications = AppNotifications.Instance;
			// With notifications-active set to 0, createNotification makes no native call and
			// queues nothing.
			PlayerPrefs.SetInt("notifications-active", 0);
			notifications.init();
			Assert.DoesNotContain("Java", Capture(() => notifications.createNotification("Lives", "Full", "lives", 60)));
			Assert.Empty(notifications.QueuedNotifications);

			PlayerPrefs.SetInt("notifications-active", 1);
			notifications.init();
			string output = Capture(() => {
				// A delay of 2592000 seconds is passed on as 2592000000 milliseconds. The
				// UnityTime overload passes TotalMillis (3600000) as it is.
				notifications.createNotification("Lives", "Full again", "lives", 2592000, 7);
				notifications.createNotification("Gift", "Open it", "gift", new UnityTime { Hours = 1, TotalMillis = 3600000 }, 8);
				notifications.createNotification(new UniversalNotification("Bonus", 2592000, "bonus", "Claim it", 9));
			});
			string call = "Java: com.playdemand.unitynotification.UnityNotificationManager.SetNotification(";
			Assert.Contains(call + "7, 2592000000, Lives, Full again, Full again, 1, 0, 1, , notify_icon_small, 0, 2, com.unity3d.player.UnityPlayerNativeActivity)", output);
			Assert.Contains(call + "8, 3600000, Gift, Open it, Open it, 1, 0, 1, ", output);
			Assert.Contains(call + "9, 2592000000, Bonus, Claim it, Claim it, 1, 0, 1, ", output);
			// Every queued notification is saved to disk in call order, together with its data
			// string.
			Assert.Equal(new[] { 7, 8, 9 }, notifications.loadNotificationsFromDisk().Select(n => n.ID));
			Assert.Equal("bonus", notifications.loadNotificationsFromDisk()[2].DATASTRING);

			// Clearing sends one cancel call per queued id.
			output = Capture(notifications.clearAllNotifications);
			Assert.Contains("UnityNotificationManager.CancelNotification(7)", output);
			Assert.Contains("UnityNotificationManager.CancelNotification(8)", output);
			Assert.Contains("UnityNotificationManager.CancelNotification(9)", output);

			// A file holding an object of the wrong type makes loading throw. Afterwards the file
			// is deleted and the queue cleared so later tests start empty.
			using (FileStream file = File.Create(saved)) {
				new BinaryFormatter().Serialize(file, new Intruder());
			}
			Assert.Throws<SerializationException>(() => notifications.loadNotificationsFromDisk());
			File.Delete(saved);
			notifications.QueuedNotifications.Clear();
		}
	}
}
