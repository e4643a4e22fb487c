// The start: a short host that does Unity's part and no more. It builds the scene's objects, plays the
// animation and runs frames through the player loop until the animation calls back, printing what
// each frame shows.
using library.io;
using library.render;
using UnityEngine;

public class Program {
	public static int Main() {
		new GameObject("GameWindow").AddComponent<GameWindow>();

		GameObject character = new GameObject("character");
		SpriteCollection sprites = character.AddComponent<SpriteCollection>();
		sprites.sprites = Resources.LoadAll<Sprite>("art");
		AnimationSequence animation = character.AddComponent<AnimationSequence>();
		animation.animData = Resources.Load("wave") as TextAsset;
		animation.sprites = sprites;
		// frames are 20 ms apart, so 50 fps shows one animation frame a frame
		animation.fps = 50;
		bool finished = false;
		animation.AddCallback(name => {
			Debug.Log(name + " reached its last frame");
			finished = true;
		});
		animation.play(AnimationSequence.PlayMode.SINGLE_SHOT);

		int frame = 0;
		while (!finished) {
			runFrame(++frame, character);
		}
		// the last frame is shown on the frame after
		runFrame(++frame, character);
		return 0;
	}

	private static void runFrame(int frame, GameObject character) {
		PlayerLoop.RunFrame();
		Transform shown = character.transform.GetChild(0);
		string parts = string.Empty;
		for (int i = 0; i < shown.childCount; i++) {
			Transform part = shown.GetChild(i);
			parts += " " + part.gameObject.GetComponent<SpriteRenderer>().sprite.name + " at " + part.position + " scale " + part.localScale + ";";
		}
		Debug.Log("frame " + frame + ":" + parts);
	}
}
