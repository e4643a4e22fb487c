/*
 * Caches Unity assets by name in one lazily created shared instance, filling per-kind dictionaries
 * from Resources paths, passed arrays or registered AssetBundles. Each kind handles repeated names
 * its own way: sprite sheets keyed by texture name are merged, the first audio clip or
 * skeleton-data object per name is kept, and later prefabs and particle GameObjects replace
 * earlier ones. loadObject routes requests by bundle name: null goes to Resources, "external" goes
 * to objects given to registerExternal, and any other name goes to a registered bundle. The text,
 * byte, JSON and CSV helpers all build on loadObject, and getJson also caches parsed results.
 */
using library.data;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace library.sys {

	// CLASS : Assets

	public class Assets {

		// using a static shared texture helps keep drawables a lot cheaper
		private static Assets instance;
		/// <summary>
		/// Static, so the fallback texture and sprite are created once and shared by every Assets
		/// object, not only the singleton.
		/// </summary>
		private static Texture2D defaultTexture;
		private static Sprite defaultSprite;

		/// <summary>
		/// Keyed by the name passed to registerBundle, or by the bundle's own name when none is
		/// given.
		/// </summary>
		private Dictionary<String, AssetBundle> bundles;
		private Dictionary<String, object> externals;
		/// <summary>
		/// Keyed by texture name; one entry can build up sprites from several load calls.
		/// </summary>
		private Dictionary< String, Sprite[] > spriteSheets;
		private Dictionary<String, AudioClip > audioClips;
		private Dictionary<String, GameObject> prefabs;
		/// <summary>
		/// A plain list, so loading the same path twice stores the non-skeleton objects twice.
		/// </summary>
		private List<Object> spineAssets;
		private Dictionary<String, Object> spineSkelData;
		private List<Object> particleAssets;
		private Dictionary<String, GameObject> particles;
		/// <summary>
		/// Keys are name + '|' + bundle. The dictionary is created on the first cached getJson
		/// call, not in the constructor.
		/// </summary>
		private Dictionary< String, Dictionary< String, object> > jsonCache;

		/// <summary>
		/// The constructor is public, so separate instances with their own caches can exist beside
		/// the one returned by getInstance; only the default texture and sprite are shared.
		/// </summary>
		public Assets(){
			bundles = new Dictionary<String, AssetBundle>();
			externals = new Dictionary<String, object>();
			spriteSheets = new Dictionary <String, Sprite[]>();
			audioClips = new Dictionary<String, AudioClip > ();
			prefabs = new Dictionary<String, GameObject>();
			spineAssets = new List<Object>();
			spineSkelData = new Dictionary<String, Object>();
			particles = new Dictionary<String, GameObject> ();
			particleAssets = new List<Object>();
		}
		
		/**
		 *  Returns the instance of assets
		 */
		public static Assets getInstance()
		{
			if (instance == null) {
				instance = new Assets();
			}
			
			return instance;
		}

		public static Assets Instance
		{
			get{
				return getInstance();
			}
		}

		/// <summary>
		/// Always false.
		/// </summary>
		public static bool isUsingVirtualBundles(){
			return false;
		}
		/**
		 *  Registers a new asset bundle
		 */
		public  void registerBundle(AssetBundle bundle, string name = null)	{
			if(name == null)
				name = bundle.name;
			// Dictionary.Add throws on a name that is already registered; call unloadBundle first
			// to replace a bundle.
			bundles.Add(name, bundle);
		}


		public void loadLocalSpriteSheet(string path){
			// Each sprite is filed under its texture's name as a one-element array, so
			// addSpriteSheet joins sprites that share a texture. For example, three sprites cut
			// from texture "atlas" end up as one three-element entry, in load order.
			Sprite[] localSpriteSheet = Resources.LoadAll <Sprite> (path);
			if(localSpriteSheet!=null)
				for(int i=0; i<localSpriteSheet.Length; i++){
					Texture2D tex = localSpriteSheet[i].texture;
					if(tex!=null)
						addSpriteSheet (tex.name, new Sprite[] { localSpriteSheet [i] });
				}
		}
		public void loadLocalSpriteSheet(Sprite[] spriteSheet){
			if(spriteSheet!=null)
				for(int i=0; i<spriteSheet.Length; i++){
					Texture2D tex = spriteSheet[i].texture;
					if(tex!=null)
						addSpriteSheet (tex.name, new Sprite[] { spriteSheet [i] });
				}
		}


		public void loadBundleSpriteSheet(AssetBundle bundle){
			// Each asset path in the bundle becomes one sheet, keyed by the texture name of its
			// first sprite; paths with no sprites are skipped.
			string[] names = bundle.GetAllAssetNames ();
			foreach (string name in names) {
				Sprite[] spritesInAsset = bundle.LoadAssetWithSubAssets< Sprite > (name);
				if (spritesInAsset.Length > 0) {
					addSpriteSheet (spritesInAsset [0].texture.name, spritesInAsset);
				}
			}
			Debug.Log ("OUTPUT: " + spriteSheets.Count);
		}

		/// <summary>
		/// Empty arrays are ignored. For a name that is already stored, the new sprites are
		/// appended: an existing 4-sprite sheet plus 2 new sprites gives 6, with the new ones at
		/// indexes 4 and 5.
		/// </summary>
		public void addSpriteSheet(string sheetName, Sprite[] spriteSheet){
			if (spriteSheet.Length <= 0)
				return;
			if (!spriteSheets.ContainsKey (sheetName))
				spriteSheets.Add (sheetName, spriteSheet);
			else {
					Sprite[] previousSpriteArray = spriteSheets [sheetName];
					int tmpLength = previousSpriteArray.Length+spriteSheet.Length;
					Sprite[] tmpSpriteArray = new Sprite[tmpLength];
					previousSpriteArray.CopyTo (tmpSpriteArray, 0); // copy previous spriteArray of same name to temporary array index - 0
					spriteSheet.CopyTo (tmpSpriteArray, previousSpriteArray.Length); // add new sprite array to tempArray index - previous.length
					spriteSheets[sheetName]=tmpSpriteArray; // replace sprite with the combined spriteList.
			}
		}


		public void loadLocalAudioClip(string path){
			AudioClip[] localAudioClips = Resources.LoadAll<AudioClip>(path);
			if (localAudioClips != null) {
				for (int i = 0; i < localAudioClips.Length; i++){
					AudioClip clip = localAudioClips [i];
					// The first clip with a given name wins; later clips with the same name are
					// ignored.
					if (clip != null && !audioClips.ContainsKey (clip.name))
						audioClips.Add (clip.name, clip);
				}
			}
		}

		public void loadLocalAudioClip(AudioClip[] localAudioClips){
			if (localAudioClips != null) {
				for (int i = 0; i < localAudioClips.Length; i++) {
					AudioClip clip = localAudioClips [i];
					if (clip != null && !audioClips.ContainsKey (clip.name))
						audioClips.Add (clip.name, clip);
				}
			}
		}

		public void loadBundleAudioClip(AssetBundle bundle){
			AudioClip[] assetClips = bundle.LoadAllAssets<AudioClip> ();
			addBundleAudioClip (assetClips);
		}

		/// <summary>
		/// Applies the same first-wins rule as the local loaders, but the array itself is not
		/// null-checked.
		/// </summary>
		public void addBundleAudioClip(AudioClip[] clips){
			for (int i = 0; i < clips.Length; i++) {
				AudioClip clip = clips [i];
				if (clip != null && !audioClips.ContainsKey (clip.name))
					audioClips.Add (clip.name, clip);
			}
		}

		public void loadLocalPrefabs(string path){
			GameObject[] localPrefabs = Resources.LoadAll<GameObject> (path);
			if (localPrefabs != null) {
				for (int i = 0; i < localPrefabs.Length; i++) {
					GameObject localPrefab = localPrefabs [i];
					if (localPrefab != null) {
						// For prefabs the last one loaded under a name replaces the earlier one,
						// the reverse of the audio rule.
						if (!prefabs.ContainsKey (localPrefab.name))
							prefabs.Add (localPrefab.name, localPrefab);
						else
							prefabs [localPrefab.name] = localPrefab;
					}
				}
			}
		}

		public void loadLocalPrefabs(GameObject[] localPrefabs){
			if (localPrefabs != null) {
				for (int i = 0; i < localPrefabs.Length; i++) {
					GameObject localPrefab = localPrefabs [i];
					if (localPrefab != null) {
						if (!prefabs.ContainsKey (localPrefab.name))
							prefabs.Add (localPrefab.name, localPrefab);
						else
							prefabs [localPrefab.name] = localPrefab;
					}
				}
			}
		}

		public void loadBundlePrefabs(AssetBundle bundle){
			GameObject[] assetPrefabs = bundle.LoadAllAssets< GameObject > ();
			foreach (GameObject prefab in assetPrefabs) {
				string name = prefab.name;
				if (prefab != null) {
					if (!prefabs.ContainsKey (name)) {
						prefabs.Add (name, prefab);
					} else {
						prefabs [name] = prefab;
					}
				}
			}
		}

		public void addBundlePrefabs(GameObject[] bundlePrefabs){
			for (int i = 0; i < bundlePrefabs.Length; i++) {
				GameObject prefab = bundlePrefabs [i];
				string name = prefab.name;
				if (prefab != null) {
					if (!prefabs.ContainsKey (name)) {
						prefabs.Add (name, prefab);
					} else {
						prefabs [name] = prefab;
					}
				}
			}
		}

		public void loadLocalSpineAssets(string path){
			Object[] spineObjs = Resources.LoadAll (path);
			if (spineObjs != null) {
				for (int i = 0; i < spineObjs.Length; i++) {
					Object spineObj = spineObjs [i];
					string name = spineObj.name;
					// Objects whose name contains "SkeletonData" are looked up by getSpineData,
					// and the first one per name is kept. All other objects are only appended to
					// spineAssets.
					if (name.Contains ("SkeletonData")) {
						if (!spineSkelData.ContainsKey (name))
							spineSkelData.Add (name, spineObj);
					} else {
						spineAssets.Add (spineObj);
					}
				}
			}
		}

		public void loadLocalSpineAssets(Object[] spineObjs){
			if (spineObjs != null) {
				for (int i = 0; i < spineObjs.Length; i++) {
					Object spineObj = spineObjs [i];
					string name = spineObj.name;
					if (name.Contains ("SkeletonData")) {
						if (!spineSkelData.ContainsKey (name))
							spineSkelData.Add (name, spineObj);
					} else {
						spineAssets.Add (spineObj);
					}
				}
			}
		}
		
		
		public void loadBundleSpineAssets(AssetBundle bundle){
			Object[] spineObjs = bundle.LoadAllAssets ();
			addLoadBundleSpineAssets (spineObjs);
		}

		public void addLoadBundleSpineAssets(Object[] spineObjs){
			for (int i = 0; i < spineObjs.Length; i++) {
				Object spineObj = spineObjs [i];
				string name = spineObj.name;
				if (name.Contains ("SkeletonData")) {
					if (!spineSkelData.ContainsKey (name))
						spineSkelData.Add (name, spineObj);
				} else {
					spineAssets.Add (spineObj);
				}
			}
		}

		public void  loadLocalParticles(string path){
			Object[] particleObjs = Resources.LoadAll (path);
			if (particleObjs != null) {
				for (int i = 0; i < particleObjs.Length; i++) {
					Object particleObj = particleObjs [i];
					// Uses an exact type comparison. Matching GameObjects become named particles
					// (last one wins), and every other object is appended to particleAssets.
					if (particleObj.GetType() == typeof(GameObject)) {
						if (particles.ContainsKey (particleObj.name)) {
							particles [particleObj.name] = (GameObject)particleObj;
						} else {
							particles.Add (particleObj.name, (GameObject)particleObj);
						}
					} else {
						particleAssets.Add (particleObj);
					}
				}
			}
		}

		public void  loadLocalParticles(Object[] particleObjs){
			if (particleObjs != null) {
				for (int i = 0; i < particleObjs.Length; i++) {
					Object particleObj = particleObjs [i];
					if (particleObj.GetType() == typeof(GameObject)) {
						if (particles.ContainsKey (particleObj.name)) {
							particles [particleObj.name] = (GameObject)particleObj;
						} else {
							particles.Add (particleObj.name, (GameObject)particleObj);
						}
					} else {
						particleAssets.Add (particleObj);
					}
				}
			}
		}

		public void loadBundleParticles(AssetBundle bundle){
			Object[] particleObjs = bundle.LoadAllAssets ();
			addBundleParticles (particleObjs);
		}

		public void addBundleParticles(Object[] particleObjs){
			for (int i = 0; i < particleObjs.Length; i++) {
				Object particleObj = particleObjs [i];
				if (particleObj.GetType() == typeof(GameObject)) {
					if (particles.ContainsKey (particleObj.name)) {
						particles [particleObj.name] = (GameObject)particleObj;
					} else {
						particles.Add (particleObj.name, (GameObject)particleObj);
					}
				} else {
					particleAssets.Add (particleObj);
				}
			}
		}

		public void registerExternal(string name, object obj){
			// Throws on a duplicate name, because Dictionary.Add does not overwrite.
			externals.Add (name, obj);
		}

		public void unloadExternal(string name)
		{
			if (externals.ContainsKey (name))
				externals.Remove (name);
		}

		public void unloadAllExternals(){
			if(externals == null)
				return;
			// The keys are copied first so that removing entries does not disturb the enumeration.
			List<string> keys = new List<string>(externals.Keys);
			for(int i=0; i<keys.Count; i++){
				string name = keys[i];
				unloadExternal (name);
			}
		}

		/// <summary>
		/// The name is removed from the registry even when no bundle was found. Passing true to
		/// Unload also unloads the objects already loaded from that bundle.
		/// </summary>
		public void unloadBundle(string name, bool unloadAllLoadedObjects){
			AssetBundle bundle = getBundle(name);
			if (bundle != null)
				bundle.Unload (unloadAllLoadedObjects);
			bundles.Remove (name);
		}

		public void unloadAllBundles(bool unloadCurrent = true){
			// The names are copied because unloadBundle removes entries from bundles while the
			// loop runs.
			List<string> bundleNames = new List<string>(bundles.Keys);
			for(int i=0;i<bundleNames.Count;i++){
				string name = bundleNames[i];
				unloadBundle(name, unloadCurrent);
			}
		}

		/**
		 *  Retrieves the specified asset bundle
		 */
		public  AssetBundle getBundle(string name)
		{
			if(hasAssetBundle(name))
				return bundles[name];
			
			return null;
		}
		
		/**
		 *  Determines if a named asset bundle is currently loaded
		 */
		public bool hasAssetBundle(string name)
		{
			return bundles.ContainsKey(name);
		}


		/// <summary>
		/// subobject -1 loads the main asset. Any other value indexes the asset's sub-assets, so 2
		/// returns the third one. With "external" and an unknown name, the lookup falls through and
		/// treats "external" as a bundle name.
		/// </summary>
		public object loadObject(String name, string bundle, System.Type type, int subobject = -1){

			if(bundle==null)
				return Resources.Load(name, type);


			if(bundle=="external" && externals.ContainsKey(name))
				return externals[name];

			// Get the Asset Bundle

			if(!hasAssetBundle(bundle))
				return null;



			// Returns null for an unregistered name or a registered null entry; both cases return
			// null to the caller.
			AssetBundle assetBundle = getBundle(bundle);
			
			if(assetBundle == null)
			{
				Debug.LogWarning("Bundle named " + bundle + " does not exist");
				return null;
			}

			// load the actual Object from the AssetBundle.
			if(subobject==-1)
			{
				return assetBundle.LoadAsset(name, type);
			}

			Object[] assetObjects = assetBundle.LoadAssetWithSubAssets(name, type);
			return assetObjects[subobject];
		} 

		public object[] loadObjects(String name, string bundle, System.Type type)
		{
			// This differs from loadObject in three ways: an empty bundle name also reads from
			// Resources, "external" always gives null, and an unregistered bundle throws instead
			// of returning null.
			if(string.IsNullOrEmpty(bundle))
				return Resources.LoadAll(name, type);
			
			if(bundle=="external")
				return null;
			
			// Get the Asset Bundle
			
			if(!hasAssetBundle(bundle))
				throw new System.NullReferenceException("Referencing an unloaded bundle " + bundle);
			
			AssetBundle assetBundle = getBundle(bundle);
			
			return assetBundle.LoadAssetWithSubAssets(name, type);
		}
		
		public TextAsset getText(String name, String bundle = null){
			return (TextAsset)loadObject(name, bundle, typeof(TextAsset), -1);
		}

		public string getString(String name, String bundle = null)
		{
			TextAsset tempAsset = getText (name, bundle);
			if (tempAsset == null)
				return null;
			return tempAsset.text;



		}

		public byte[] getRawBytes(string name, string bundle = null, string postfix = ".bytes")
		{
			// External entries are returned with an as-cast, so an object that is not a byte array
			// yields null.
			if(bundle == "external")
			{
				if(externals != null && externals.ContainsKey (name))
					return externals[name] as byte[];
				return null;
			}
			else
			{
				// Any other bundle value reads the TextAsset's raw bytes through loadObject.
				TextAsset tempAsset = getText (name, bundle);
				if(tempAsset == null)	return null;
				return tempAsset.bytes;
			}
		}

		public byte[] getBytes(string name, string bundle = null)
		{
			return getRawBytes(name, bundle, ".bytes");
		}

		public GameObject getGameObject(String name, String bundle = null, int subobject = -1)
		{
			return loadObject(name, bundle, typeof(GameObject), subobject) as GameObject;
		}

		public Texture2D getTexture2D(String name, String bundle=null, int subobject=-1)
		{
			return loadObject(name, bundle, typeof(Texture2D), subobject) as Texture2D;
		}
	
		public Sprite[] getSpriteSheet(string bundle, string sheet){
			if (spriteSheets.ContainsKey (sheet)) {
				return spriteSheets [sheet];
			}
			return null;
		}

		public AudioClip getAudioClip(string name){
			if (audioClips.ContainsKey (name)) {
				return audioClips [name];
			}
			return null;
		}

		public GameObject getPrefab(string name){
			if (prefabs.ContainsKey (name)) {
				return prefabs [name];
			}
			return null;
		}

		public Object getSpineData(string name){
			if (spineSkelData.ContainsKey (name)) {
				return spineSkelData [name];
			} else {
				return null;
			}
		}

		public GameObject getParticle(string name){
			if (particles.ContainsKey (name)) {
				return particles [name];
			}
			return null;
		}
		
		public List<Dictionary<string, object>> getCSVVector(string name, string fileName, bool trim = true){
			// Always reads fileName from Resources, because the bundle is null. When the asset is
			// missing, null bytes are passed straight to the parser.
			byte[] bytes = getRawBytes(fileName, null, ".bytes");
			CSVParser parser = new CSVParser ();
			List<Dictionary<string, object>> csvAsDict = parser.parseNew (bytes, trim);
			return csvAsDict;
		}

		public Dictionary< string, object > getJson(string name, string bundle = null, bool cache = true){

			if (cache) {
				if (jsonCache == null)
					jsonCache = new Dictionary<string, Dictionary<string, object>> ();
				// A null bundle produces the key "name|". A cached dictionary that is empty is not
				// returned, so a missing or empty file is read again on every call.
				if (jsonCache.ContainsKey (name + '|' + bundle)) {
					Dictionary<string, object> result = jsonCache [name + '|' + bundle];
					if(result!=null && result.Keys.Count>0)
						return jsonCache [name + '|' + bundle];
				}
			}

			byte[] bytes = getRawBytes (name, bundle, ".bytes");
			Dictionary<string, object> dict;
			if (bytes != null) {
				JsonSerialiser json = new JsonSerialiser ();
				dict = json.deserialiseBytes (bytes);
			} else {
				// A missing file gives an empty dictionary instead of null. It is stored in the
				// cache, but the check above ignores it the next time.
				Debug.LogWarning ("Missing Json File: " + name + ", Bundle: " + bundle);
				dict = new Dictionary<string, object> ();
			}

			if(cache && dict!=null)
				jsonCache[name + '|' + bundle]=dict;

			return dict;
		}

		public IList<string[]> getCsv(string name, string bundle, bool header = true){
			String str = getString(name, bundle);
			if(str==null) return null;
			// Rows are split on '\n' and fields on ',' with no quote handling, so a quoted comma
			// still splits the field. A trailing newline adds a final one-field row containing "".
			String[] rows = str.Split('\n');
			IList<String[]> result = new List<String[]>(rows.Length);
			for(int i=0; i<rows.Length; i++){
				String row = rows[i];

				// strip off a "\r"
				if(row.EndsWith("\r")) row = row.Substring(0, (row.Length)-1);

				String[] values = row.Split(',');
				
				// header true keeps the first row and header false drops it. For "a,b\r\n1,2",
				// false gives only ["1","2"].
				if(i==0 && !header) continue;
				else result.Add(values);
			}
			return result;
		}

		/// <summary>
		/// Returns the Default Texture2D
		/// </summary>
		/// <returns>The default texture.</returns>
		public Texture2D getDefaultTexture() {
			if (defaultTexture == null) {
				// A 32x32 ARGB32 texture with no mipmaps, filled solid magenta. Apply is needed to
				// push the SetPixels changes to the texture.
				Texture2D tempTexture = new Texture2D (32, 32, TextureFormat.ARGB32, false);
				Color col = new Color (1f, 0, 1f, 1f);
				Color[] colorArray = tempTexture.GetPixels ();
				for (int i = 0; i < colorArray.Length; i++) {
					colorArray [i] = col;
				}
				tempTexture.SetPixels (colorArray);
				tempTexture.Apply ();
				defaultTexture = tempTexture;
			}
			return defaultTexture;

		}
		/// <summary>
		/// Returns the Default Sprite
		/// </summary>
		/// <returns>The default sprite.</returns>
		public Sprite getDefaultSprite() {
			if (defaultSprite == null) {
				// The sprite covers the whole 32x32 default texture with its pivot at the centre.
				defaultSprite = Sprite.Create(getDefaultTexture (),
					new Rect(0,0, 32, 32), 
					new Vector2(0.5f,0.5f));	
			}
			return defaultSprite;

		}

		/// <summary>
		/// Asset paths are not available at runtime, so this always returns null.
		/// </summary>
		/// <returns>Always null.</returns>
		/// <param name="bundle">Bundle.</param>
		/// <param name="sheetOrName">Sheet or name.</param>
		public static string[] getAssetPathsFromAssetBundleAndAssetName(string bundle, string sheetOrName){
			return null;
		}
	}
}
