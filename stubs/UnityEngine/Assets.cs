// Stand-in for Unity's engine (UnityEngine): assets, Resources and asset bundles, read from files.
// Resources/ beside the running program holds what Unity would build into the game; a bundle is a
// folder. By extension a file is a texture and a sprite (.png), an audio clip (.wav, .ogg), a prefab
// (.prefab) or a text asset (anything else).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
	public class Texture2D : Object {
		private Color[] pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.width = width;
			this.height = height;
		}

		public int width { get; }
		public int height { get; }

		public Color[] GetPixels() {
			return (Color[])(pixels ?? new Color[width * height]).Clone();
		}

		public void SetPixels(Color[] colors) {
			pixels = (Color[])colors.Clone();
		}

		public void Apply() {
			// there is no graphics card to upload to
		}

		/// <summary>
		/// Sized from the PNG header (width and height, big-endian, at bytes 16 and 20); null for
		/// anything that is not a PNG.
		/// </summary>
		internal static Texture2D fromPng(byte[] png, string name) {
			if (png == null || png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') {
				return null;
			}
			int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
			int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
			return new Texture2D(width, height, TextureFormat.ARGB32, false) { name = name };
		}
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return Create(texture, rect, pivot, 100);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
			return new Sprite { texture = texture };
		}
	}

	public class TextAsset : Object {
		internal TextAsset(byte[] bytes) {
			this.bytes = bytes;
		}

		public byte[] bytes { get; }

		public string text {
			get { return Encoding.UTF8.GetString(bytes); }
		}
	}

	public class AudioClip : Object {
	}

	public static class Resources {
		private static readonly string root = Path.Combine(AppContext.BaseDirectory, "Resources");
		private static readonly Dictionary<string, Object[]> loaded = new Dictionary<string, Object[]>();

		public static Object Load(string path) {
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type type) {
			return find(path, false).FirstOrDefault(type.IsInstanceOfType);
		}

		public static Object[] LoadAll(string path) {
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type type) {
			return find(path, true).Where(type.IsInstanceOfType).ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object {
			return find(path, true).OfType<T>().ToArray();
		}

		/// <summary>
		/// An asset's path is its file's path below Resources/ without its last extension; with
		/// below, a folder's path also gives every asset beneath it.
		/// </summary>
		private static IEnumerable<Object> find(string path, bool below) {
			if (!Directory.Exists(root)) {
				yield break;
			}
			string folder = path.TrimEnd('/') + "/";
			foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
				string assetPath = Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/');
				if (assetPath == path || (below && (folder == "/" || assetPath.StartsWith(folder)))) {
					foreach (Object asset in read(file)) {
						yield return asset;
					}
				}
			}
		}

		/// <summary>
		/// A file is read once; later loads hand out the same assets, as Unity does.
		/// </summary>
		internal static Object[] read(string file) {
			if (loaded.TryGetValue(file, out Object[] assets)) {
				return assets;
			}
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file).ToLowerInvariant()) {
				case ".png":
					Texture2D texture = Texture2D.fromPng(File.ReadAllBytes(file), name);
					Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					sprite.name = name;
					assets = new Object[] { texture, sprite };
					break;
				case ".wav":
				case ".ogg":
					assets = new Object[] { new AudioClip { name = name } };
					break;
				case ".prefab":
					assets = new Object[] { new GameObject(name) };
					break;
				default:
					assets = new Object[] { new TextAsset(File.ReadAllBytes(file)) { name = name } };
					break;
			}
			loaded[file] = assets;
			return assets;
		}
	}

	/// <summary>
	/// A bundle is a folder; its assets are named by file name without extension.
	/// </summary>
	public class AssetBundle : Object {
		private List<Object> assets;

		public static AssetBundle LoadFromFile(string path) {
			if (!Directory.Exists(path)) {
				return null;
			}
			List<Object> assets = new List<Object>();
			foreach (string file in Directory.GetFiles(path).OrderBy(f => f, StringComparer.Ordinal)) {
				assets.AddRange(Resources.read(file));
			}
			return new AssetBundle { name = Path.GetFileName(path.TrimEnd('/')), assets = assets };
		}

		public string[] GetAllAssetNames() {
			return assets.Select(asset => asset.name).Distinct().ToArray();
		}

		public Object LoadAsset(string name, Type type) {
			return LoadAssetWithSubAssets(name, type).FirstOrDefault();
		}

		public Object[] LoadAssetWithSubAssets(string name, Type type) {
			return assets.Where(asset => asset.name == name && type.IsInstanceOfType(asset)).ToArray();
		}

		public T[] LoadAssetWithSubAssets<T>(string name) where T : Object {
			return assets.Where(asset => asset.name == name).OfType<T>().ToArray();
		}

		public Object[] LoadAllAssets() {
			return assets.ToArray();
		}

		public T[] LoadAllAssets<T>() where T : Object {
			return assets.OfType<T>().ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects) {
			assets.Clear();
		}
	}
}
