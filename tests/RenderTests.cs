/*
 * Checks the rendering scripts: an Alert's native dialog and its show and hide events, and
 * ExternalSprite loading a file URL into a SpriteRenderer or a UI Image. It also covers
 * AnimationSequence playing the walk data and AnimUtils' fixed answers. Timing rests on the stub's
 * fixed 0.02 s deltaTime, and downloads finish in the background, so the tests wait with RunUntil.
 */
using System.Collections.Generic;
using library.io;
using library.render;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Host;

namespace Tests {
	public class RenderTests {
		[Fact]
		public void AlertShowsTheNativeDialogAndHearsItsEvents() {
			Alert alert = new Alert("Title", "Text", "Yes", "No");
			Listener listener = new Listener();
			alert.addShowListener(listener);
			alert.addHideListener(listener);
			// Events arrive as name#argument strings and reach the listener as name=argument.
			library.sys.EventHandler.getInstance().callback("alert_show#null");
			library.sys.EventHandler.getInstance().callback("alert_hide#1");
			library.sys.EventHandler.getInstance().unregisterCallbackObject(listener);
			Assert.Equal(new[] { "alert_show=null", "alert_hide=1" }, listener.heard);

			// Showing the alert logs the dialog's Java construction and then its show call.
			string output = Capture(alert.show);
			Assert.Contains("Java: new com.zenrilio.android.ui.SimpleAlert(com.unity3d.player.UnityPlayer.currentActivity, Title, Text, Yes, No)", output);
			Assert.Contains("Java: com.zenrilio.android.ui.SimpleAlert.show()", output);
		}

		[Fact]
		public void ExternalSpriteShowsTheDownloadedImage() {
			string url = "file://" + Resource("art/hero.png");
			ExternalSprite world = new GameObject().AddComponent<ExternalSprite>();
			world.URL = url;
			RunUntil(() => world.SpriteImage != null);
			SpriteRenderer renderer = world.gameObject.GetComponent<SpriteRenderer>();
			Assert.Same(world.SpriteImage, renderer.sprite);
			// The sprite goes to a SpriteRenderer with sorting order 11, and the image is 24 by
			// 32.
			Assert.Equal(11, renderer.sortingOrder);
			Assert.Equal(new[] { 24, 32 }, new[] { world.Width, world.Height });
			// Clearing the sprite and setting the URL again loads into the same renderer.
			world.SpriteImage = null;
			world.URL = url;
			RunUntil(() => world.SpriteImage != null);
			Assert.Same(world.SpriteImage, renderer.sprite);

			GameObject panel = new GameObject();
			Image image = panel.AddComponent<Image>();
			ExternalSprite ui = panel.AddComponent<ExternalSprite>();
			// In UI mode the Image gets the sprite, and no SpriteRenderer is added.
			ui.IsUI = true;
			ui.Image = image;
			ui.URL = url;
			RunUntil(() => image.sprite != null);
			Assert.Null(panel.GetComponent<SpriteRenderer>());

			ExternalSprite broken = new GameObject().AddComponent<ExternalSprite>();
			Capture(() => {
				// A missing file makes the load fail: ERROR: and the URL are logged, and no sprite
				// is set.
				broken.URL = "file:///nowhere/none.png";
				RunUntil(() => Logged.Contains("ERROR: "));
			});
			Assert.Contains("URL: file:///nowhere/none.png", Logged);
			Assert.Null(broken.SpriteImage);
		}

		/// <summary>
		/// The finish callback receives the game object's name, walker.
		/// </summary>
		private static AnimationSequence animation(float fps, int repeats, List<string> finished) {
			GameObject character = new GameObject("walker");
			SpriteCollection sprites = character.AddComponent<SpriteCollection>();
			sprites.sprites = Resources.LoadAll<Sprite>("art");
			AnimationSequence animation = character.AddComponent<AnimationSequence>();
			animation.animData = Resources.Load("anim/walk") as TextAsset;
			animation.sprites = sprites;
			animation.fps = fps;
			animation.repeats = repeats;
			animation.AddCallback(name => finished.Add(name));
			return animation;
		}

		/// <summary>
		/// The one child the animation shows: each part's sprite, position and scale.
		/// </summary>
		private static string shown(AnimationSequence animation) {
			Assert.Equal(1, animation.transform.childCount);
			Transform frame = animation.transform.GetChild(0);
			string parts = string.Empty;
			for (int i = 0; i < frame.childCount; i++) {
				Transform part = frame.GetChild(i);
				parts += part.gameObject.GetComponent<SpriteRenderer>().sprite.name + part.position + part.localScale + " ";
			}
			return parts.Trim();
		}

		[Fact]
		public void AnimationSequencePlaysOnceAndCallsBack() {
			List<string> finished = new List<string>();
			// At 50 fps an animation frame lasts 0.02 s, one player-loop step, so each Frames(1)
			// moves on one animation frame.
			AnimationSequence walk = animation(50, -1, finished);
			walk.play(AnimationSequence.PlayMode.SINGLE_SHOT);
			// These stray children are gone by the first check, which expects exactly one child.
			new GameObject().transform.SetParent(walk.transform);
			new GameObject().transform.SetParent(walk.transform);

			// anim data keeps dot decimals whatever the system's culture
			InCulture("de-DE", () => Frames(1));
			Assert.Equal("hero(0.0, 0.0, 0.0)(1.0, 1.0, 1.0) coin(4.0, 6.0, 0.0)(1.0, 1.0, 1.0)", shown(walk));
			Frames(1);
			// The callback has fired by the second frame. Two more frames leave the coin frame
			// shown and the sequence stopped, with no second call.
			Assert.Equal("hero(1.5, 0.0, 0.0)(2.0, 2.0, 1.0)", shown(walk));
			Assert.Equal(new[] { "walker" }, finished);
			Frames(2);
			Assert.Equal("coin(5.0, 7.0, 0.0)(1.0, 1.0, 1.0)", shown(walk));
			Assert.Equal(AnimationSequence.PlayMode.STOPPED, walk.currentMode());
			Assert.True(walk.isAnimationFinished());
			Assert.Single(finished);
		}

		[Fact]
		public void AnimationSequenceLoopsAndPingPongsForItsRepeats() {
			List<string> finished = new List<string>();
			// At 25 fps each animation frame lasts two steps of 0.02 s. With 2 repeats the loop
			// runs frames 1 to 3 twice, then rests on frame 1 and stops.
			AnimationSequence loop = animation(25, 2, finished);
			loop.play(AnimationSequence.PlayMode.LOOP);
			List<int> frames = new List<int>();
			for (int i = 0; i < 14; i++) {
				Frames(1);
				frames.Add(loop.frame);
			}
			Assert.Equal(new[] { 1, 2, 2, 3, 3, 1, 1, 2, 2, 3, 3, 1, 1, 1 }, frames);
			Assert.Equal(AnimationSequence.PlayMode.STOPPED, loop.currentMode());

			// Ping-pong at 50 fps shows the end frame 3 twice as it turns, comes back to 1 and
			// stops. Each of the two sequences calls back once.
			AnimationSequence pingPong = animation(50, 1, finished);
			pingPong.play(AnimationSequence.PlayMode.PING_PONG);
			frames.Clear();
			for (int i = 0; i < 7; i++) {
				Frames(1);
				frames.Add(pingPong.frame);
			}
			Assert.Equal(new[] { 2, 3, 3, 2, 1, 1, 1 }, frames);
			Assert.Equal(AnimationSequence.PlayMode.STOPPED, pingPong.currentMode());
			Assert.Equal(2, finished.Count);
		}

		[Fact]
		public void AnimUtilsAnswerTheirFixedLabels() {
			// AnimUtils gives an empty table and no labels, -1 for a timeline frame, and 0 for the
			// other queries.
			Assert.Empty(AnimUtils.buildTable());
			Assert.False(AnimUtils.hasLabel("walk"));
			Assert.Equal(-1, AnimUtils.getTimelineFrame("walk", 0));
			Assert.Equal(0, AnimUtils.getLabelLength("walk"));
			Assert.Equal(0, AnimUtils.playAtFixedRate("walk"));
			Assert.Equal(0, new AnimUtils().getLabelTime(null));
		}
	}
}
