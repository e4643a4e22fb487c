/*
 * Builds social objects (app requests and graph publish calls) from a keyed table of object
 * definitions. getObjectData reads the table, which is set through load or else loaded lazily from
 * the "opengraph" JSON asset. getObject picks a test group by a weighted roll from a weights CSV,
 * resolves each field allowed for the entry's type with group and language fallbacks, and rejects
 * the entry when a required field is missing. getRequest turns a resolved object into a
 * RequestItem, while publish and publishScore send calls through FacebookConnect. getInstance
 * returns the most recently constructed instance, creating one if none exists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using library.sys;

namespace library.social
{
	public class GraphObjectFactory {
		
		private static GraphObjectFactory instance;
		/// <summary>
		/// Each construction replaces the stored instance and logs a warning if one already
		/// existed, so getInstance returns the newest object.
		/// </summary>
		public GraphObjectFactory() {
			if (instance != null) {
				Debug.LogWarning("GraphObjectFactory is a singleton");
			}
			instance = this;
		}
		
		/// <summary>
		/// The constructor stores itself in instance, which is why the result of new is not
		/// assigned here.
		/// </summary>
		public static GraphObjectFactory getInstance() {
			if (instance == null) { 
				new GraphObjectFactory();
			}
			return instance;
		}
		
		/// <summary>
		/// These are row indexes into VALID_FIELDS and REQUIRED_FIELDS; getType maps the entry's
		/// "type" string to one of them.
		/// </summary>
		private const int OBJECT_TYPE_FEEDPOST       = 0;
		private const int OBJECT_TYPE_REQUEST        = 1;
		private const int OBJECT_TYPE_NOTIFICATION   = 2;
		private const int OBJECT_TYPE_OPENGRAPH      = 3;
		private const int OBJECT_TYPE_SUBSCRIPTION   = 4;
		private const int OBJECT_TYPE_CURRENCY       = 5;
		private const int OBJECT_TYPE_FEEDGAME       = 6;
		private const int OBJECT_TYPE_ACHIEVEMENT    = 7;

		private Dictionary<string,object> data;
		
		/// <summary>
		/// There is one row per object type, in the order of the OBJECT_TYPE constants. getObject
		/// copies exactly these fields, so any other key in an entry is ignored.
		/// </summary>
		private string[][] VALID_FIELDS = new string[][] {
			new string[] { "type", "title", "description", "image", 
				"link", "throttle", "game_object_id", "quantity" },
			new string[] { "type", "title", "description", "subtype",
				"game_object_id", "quantity" },
			new string[] { "type", "description", "game_object_id", "quantity" },
			new string[] { "type", "title", "description", "image" },
			new string[] { "type", "title", "description", "image", "fbpayment:price", 
				"fbpayment:alternate_price", "fbpayment:trial_duration" },
			new string[] { "type", "title", "description", "image", "fbpayment:rate" },
			new string[] { "type", "title", "description", "image", "og:video", "og:video:type",
				"og:video:width", "og:video:height"},
			new string[] { "type", "title", "description", "image", "game:points"}
		};

		/// <summary>
		/// This is parallel to VALID_FIELDS: row and column positions must match, and each row has
		/// the same length as its field row. Only the feedpost row has optional fields
		/// (game_object_id and quantity), which getObject fills with an empty string when they are
		/// absent.
		/// </summary>
		private bool[][] REQUIRED_FIELDS = new bool[][] {
			new bool[] { true, true, true, true, true, true, false, false },
			new bool[] { true, true, true, true, true, true },
			new bool[] { true, true, true, true },
			new bool[] { true, true, true, true },
			new bool[] { true, true, true, true, true, true, true },
			new bool[] { true, true, true, true, true },
			new bool[] { true, true, true, true, true, true, true, true },
			new bool[] { true, true, true, true, true },
		};
		private string domain = "evilisland";
		private string hostURL = "http://minigame-dev.example/evilisland/";

		/// <summary>
		/// Supplies the table directly; once it is set, getObjectData never reads the asset.
		/// </summary>
		public void load(Dictionary<string,object> data) {
			this.data = data;
		}

		/// <summary>
		/// When no table is set, the asset is loaded on this call; if loading fails, data stays
		/// null and the next call tries again. A missing key returns null.
		/// </summary>
		private Dictionary<string,object> getObjectData(string key) {
			if (data == null) {
				data = Assets.getInstance().getJson("opengraph", null, true);
				if (data != null) { 
					return (Dictionary<string,object>)data.GetValueOrDefault(key);
				} else {
					Debug.LogWarning("opengraph data not loaded!");
				}
				
				return null;
			}
			return (Dictionary<string,object>)data.GetValueOrDefault(key);
		}
		
		/// <summary>
		/// Tries keys from most to least specific and returns the first non-null value. For field
		/// "title", group "B" and lang "en" the order is "title_en_B", then "title_B", then
		/// "title_en", then "title". A null group skips the first two.
		/// </summary>
		private object getObjectField(Dictionary<string,object> rawData, string field, string group) {
			string lang = "en";
			object col = null;
			string key;
			
			if (group != null) {
				key = field + '_' + lang + '_' + group;
				col = rawData.GetValueOrDefault(key);
				if (col == null) {
					key = field + '_' + group;
				}
				
				col = rawData.GetValueOrDefault(key);
			}
			
			if (col == null) {
				key = field + '_' + lang;
				col = rawData.GetValueOrDefault(key);
				if (col == null) {
					key = field;
				}
				
				col = rawData.GetValueOrDefault(key);
			}
			
			return col;
		}
		
		/// <summary>
		/// Any unlisted name, including an empty one, falls back to the generic opengraph row.
		/// </summary>
		private int getType(string typeName) {
			switch(typeName) {
			case "feedpost":
				return OBJECT_TYPE_FEEDPOST;
			case "request":
				return OBJECT_TYPE_REQUEST;
			case "notification":
				return OBJECT_TYPE_NOTIFICATION;
			case "fbpayment:subscription":
				return OBJECT_TYPE_SUBSCRIPTION;
			case "fbpayment:currency":
				return OBJECT_TYPE_CURRENCY;
			case "game":
				return OBJECT_TYPE_FEEDGAME;
			case "game.achievement":
				return OBJECT_TYPE_ACHIEVEMENT;
			default:
				return OBJECT_TYPE_OPENGRAPH;
			}
		}
		
		/// <summary>
		/// Returns null when the entry, its type or a required field is missing. Otherwise it
		/// returns a dictionary holding every allowed field plus "testgroup" and "key".
		/// </summary>
		private Dictionary<string,object> getObject(string key, Dictionary<string,object> _params=null) {
			Dictionary<string,object> rawData = getObjectData(key);
			
			if (rawData == null) {
				Debug.LogWarning("object " + key + " is null, returning null");
				return null;
			}
			
			char[] alphabet = new char[] { 'A', 'B', 'C', 'D', 'E',
                                           'F', 'G', 'H', 'I', 'J',
                                           'K', 'L', 'M', 'N', 'O',
                                           'P', 'Q', 'R', 'S', 'T',
                                           'U', 'V', 'W', 'X', 'Y',
                                           'Z'
                                         };
			string objectFieldGroup = null;
			
			int segments = 1;
			if (rawData.GetValueOrDefault("segments") != null) {
				segments = Int32.Parse(Convert.ToString(rawData["segments"]));
			}
			
			// read testing weights
			List<Dictionary<string,object>> rows = null;
			// A missing weights file is logged as a warning and no test group is chosen; only
			// UnityException is caught here.
			try {
				rows = Assets.getInstance().getCSVVector("weights","weights.csv", true);
			} catch (UnityException _e) {
				Debug.LogWarning("weights not loaded " + _e);
			}   
			if (rows != null) { 
				Dictionary<string,object> target = null;
				
				// The first row whose "object" column equals the key wins, and later duplicates
				// are ignored.
				for (int i=0; i<rows.Count; i++) {
					if (Convert.ToString(rows[i]["object"]) == key) {
						target = rows[i];
						break;
					}
				}
				
				if (target != null) { 
					List<int> targetWeights = new List<int>();
					int lastWeight = 0;
					// Builds running totals over columns A to Z, where a null cell counts as 0 and
					// every row must have all 26 letter columns. Example: A=3, B=1 and the rest 0
					// give totals 3, 4, 4, … and lastWeight 4.
					for (int i=0; i<alphabet.Length; i++) {
						int weight = 0;
						if (target[alphabet[i].ToString()] != null) {
							weight = Int32.Parse(Convert.ToString(target[alphabet[i].ToString()]));
						}
						
						lastWeight = lastWeight + weight;
						targetWeights.Add(lastWeight);
					}
					
					// Unity's integer Range excludes the upper bound, so roll runs from 0 to
					// lastWeight-1. In the example, rolls 0 to 2 pick A and roll 3 picks B. If all
					// weights are 0, roll is 0, no total exceeds it, and the group stays null.
					int roll = UnityEngine.Random.Range(0, lastWeight);
					
					for (int i=0; i<targetWeights.Count; i++) {
						if (roll < targetWeights[i]) {
							objectFieldGroup = alphabet[i].ToString();
							break;
						}
					}
				}
			}
			
			Dictionary<string,object> objData = new Dictionary<string,object>();
			
			// Without a type no field row can be chosen, so the entry is rejected.
			if (rawData.GetValueOrDefault("type") == null) {
				Debug.LogWarning(key + " type field is null");
				return null;
			}
			
			int objectTypeIndex = getType(Convert.ToString(rawData["type"]));
			string[] validfields = VALID_FIELDS[objectTypeIndex];
			bool[] requiredFields = REQUIRED_FIELDS[objectTypeIndex];
			
			// grab all fields from json
			for (int i = 0; i < validfields.Length; i++) {
				string fieldName = validfields[i];
				objData[fieldName] = getObjectField(rawData, fieldName, objectFieldGroup);
				
				// A missing required field aborts the whole object. A missing optional field is
				// stored as an empty string, so callers never see null in an allowed field.
				if (objData[fieldName] == null && requiredFields[i]) {
					Debug.LogWarning(key + " object field "+fieldName+"is null, cant create object");
					return null;
				} else if(objData[fieldName] == null){
					objData[fieldName] = String.Empty;
				}
			}
			
			// This may be null when no weights row matched; getRequest reads it through
			// Convert.ToString, which turns null into an empty string.
			objData["testgroup"] = objectFieldGroup;
			objData["key"] = key;
			return objData;
		}
		
		/// <summary>
		/// Expects the key's entry to have type "request", because only that row puts subtype into
		/// objData, and the id and quantity fields must hold integers for Int32.Parse. Returns null
		/// when the object cannot be built or the subtype is unknown.
		/// </summary>
		public RequestItem getRequest(string key, Dictionary<string,object> _params=null) {
			Dictionary<string,object> objData = getObject(key, _params);
			if (objData == null) {
				return null;
			}
			
			RequestItem ri = new RequestItem();
			
			ri.setMessage(Convert.ToString(objData["description"]));
			ri.setObjectId(Int32.Parse(Convert.ToString(objData["game_object_id"])));
			ri.setObjectQuantity(Int32.Parse(Convert.ToString(objData["quantity"])));
			ri.setWindowTitle(Convert.ToString(objData["title"]));
			ri.setOpenGraphKey(Convert.ToString(objData["key"]));
			ri.setTestGroup(Convert.ToString(objData["testgroup"]));
			
			// request type handling
			switch (Convert.ToString(objData["subtype"])) {
			case "invite":
				ri.setType(RequestItem.TYPE_INVITE);
				break;
			case "gift":
				ri.setType(RequestItem.TYPE_GIFT);
				break;
			case "request":
				ri.setType(RequestItem.TYPE_REQUEST);
				break;
			case "response":
				ri.setType(RequestItem.TYPE_RESPONSE);
				break;
			default:
				Debug.LogWarning("request subtype " + objData["subtype"] + " is not valid, returning");
				return null;
			}
			
			return ri;
		}
		
		/// <summary>
		/// Chooses the object kind from the key's first character. 'c' gives "level" when the key
		/// contains "campaign" and "zone" otherwise, 'b' gives "ball", and any other first
		/// character logs a warning and returns without a call. The key must be non-empty, since
		/// its first character is read directly.
		/// </summary>
		public void publish(string openGraphKey, string action, string[] objs = null) {
			string geoType = String.Empty;
			switch(openGraphKey.ToCharArray()[0]) {
			case 'c':
				if (openGraphKey.Contains("campaign")) {
					geoType = "level";
				} else {
					geoType = "zone";
				}
				break;
			case 'b':
				geoType = "ball";
				break;
			}
			
			if (geoType.Length == 0) {
				Debug.LogWarning("Couldnt find object type");
				return;
			}
			
			// The object parameter is the escaped host URL, followed by the already-escaped text
			// "opengraph?id=" and the escaped key, so the whole object URL travels as one query
			// value.
			string call = "/me/" + domain + ":" + action + "?" +geoType+"="+ WWW.EscapeURL(hostURL) + "opengraph%3Fid%3D" +WWW.EscapeURL(openGraphKey);

			Debug.Log("--- publishing open graph ---");
			Debug.Log("app: " + domain);
			Debug.Log("obj type: " + geoType);
			Debug.Log("'obj key: " + openGraphKey);
			Debug.Log("obj action: " + action);
			Debug.Log("call: " + call);
			Debug.Log("-------------------------------");
            FacebookConnect.getInstance().facebookAPICall(call, null);
		}

		/// <summary>
		/// Passes the parameters unchanged to the scores endpoint for the current user.
		/// </summary>
		public void publishScore(Dictionary<string, string> parameters) {
			FacebookConnect.getInstance().facebookAPICall("/me/scores/", parameters);
		}
	}
}
