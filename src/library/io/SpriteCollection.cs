using System;
using UnityEngine;

namespace library.io {
	/// <summary>
	/// The sprites an animation is drawn from.
	/// </summary>
	public class SpriteCollection : MonoBehaviour {
		public Sprite[] sprites;

		/// <summary>
		/// One new game object with a child for each name, showing that sprite, placed at its matrix's
		/// translation and scaled by its diagonal.
		/// </summary>
		public GameObject getUnifiedGameObject(string[] names, Matrix4x4[] mats) {
			GameObject unified = new GameObject("unified");
			for (int i = 0; i < names.Length; i++) {
				GameObject part = new GameObject(names[i]);
				part.transform.parent = unified.transform;
				part.transform.localPosition = new Vector3(mats[i].m03, mats[i].m13, 0);
				part.transform.localScale = new Vector3(mats[i].m00, mats[i].m11, 1);
				part.AddComponent<SpriteRenderer>().sprite = getSprite(names[i]);
			}
			return unified;
		}

		/// <summary>
		/// "symbol::n" is the n-th sprite (from 1) cut from the texture named symbol; any other name
		/// is a sprite's own.
		/// </summary>
		private Sprite getSprite(string spriteName) {
			string[] parts = spriteName.Split(new string[] { "::" }, StringSplitOptions.None);
			if (parts.Length == 1) {
				return Array.Find(sprites, sprite => sprite.name == spriteName);
			}
			Sprite[] cut = Array.FindAll(sprites, sprite => sprite.texture != null && sprite.texture.name == parts[0]);
			int n = int.Parse(parts[1]);
			return n >= 1 && n <= cut.Length ? cut[n - 1] : null;
		}
	}
}
