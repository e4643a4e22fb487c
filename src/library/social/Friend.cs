/*
 * Represents one person from the social layer: the player, a friend who plays, or a non-player who
 * can be invited. load builds it from server or SDK dictionaries. Display names are derived from
 * the stored full name, profile images are fetched lazily through ExternalSprite or WWW, and
 * exchange rates are read from the attached user data. Invite, gift and request cooldowns compare
 * wall-time stamps against a cooldown. Gift and request stamps are kept in TrackingStore under
 * keys built from the Facebook id, while the invite stamp is held on the object as well.
 */
namespace library.social
{
	using System.Collections.Generic;
	using System.Globalization;
	using UnityEngine;
	using library.render;
	using library.data;
	using library.game;


	public class Friend
	{
		/// <summary>
		/// Distinct powers of two; getType returns exactly one of them, and tieBreaker shifts it
		/// into the upper bits.
		/// </summary>
		public static int TYPE_PLAYER = 1;
		public static int TYPE_FRIEND = 2;
		public static int TYPE_VIRTUAL = 4;
		public static int TYPE_NONPLAYER = 8;

		private string uid;
		private string fbID;
		private string name = "Player Name";
		private string url = "http://profile.cdn.example/default_profile_t.jpg";
		private string gender;

		private Dictionary<string, object> tracking;

		private bool _isMe;
		private bool _isGamer;
		private bool selected = false;

		private int tie = 0;

		private Dictionary<string, object> userData;
		/// <summary>
		/// Created by whichever of getProfilePicture and getProfilePictureUI is called first, and
		/// reused by both after that.
		/// </summary>
		private ExternalSprite exSprite;
		private Sprite profileSprite;
		private WWW profileSpriteRequest;
		private int timeInvitedVal=-1;
	
		public Friend ()
		{

		}


		/// <summary>
		/// Returns the text before the first space, trimmed, or the whole name when it has no
		/// space; for example "Ann Marie Lee" gives "Ann".
		/// </summary>
		public string getForeName ()
		{
			int spaceIndex = name.IndexOf (" ");
			if (spaceIndex != -1) {
				return TextUtils.trim (name.Substring (0, spaceIndex));
			}
			return name;
		}
	
		/// <summary>
		/// Returns everything after the first space, trimmed, so "Ann Marie Lee" gives "Marie Lee".
		/// </summary>
		public string getSurName ()
		{
			int spaceIndex = name.IndexOf (" ");
			if (spaceIndex != -1) {
				return TextUtils.trim (name.Substring (spaceIndex + 1));
			}
			return string.Empty;
		}

		public string fullName ()
		{
			return TextUtils.trim (name);
		}
	
		/// <summary>
		/// "Ann Marie Lee" becomes "Ann M". A single-word name comes back unchanged, and "Ann " has
		/// an empty surname, so it gives "Ann".
		/// </summary>
		public string shortName ()
		{
			string foreName = getForeName ();
			if (foreName == name) {
				return foreName;
			}
			string surName = getSurName ();
			if (surName.Length > 0) {
				return foreName + ' ' + surName.Substring (0, 1);
			}
			return foreName;
		}
	
		public string facebookId ()
		{
			return fbID;
		}

		public void markSelected ()
		{
			selected = true;
		}

		public void clearSelected ()
		{
			selected = false;
		}

		public bool toggleSelected ()
		{
			selected = !selected;
			return selected;
		}

		public bool isSelected ()
		{
			return selected;
		}

		/// <summary>
		/// Checked in order of precedence: the player first, then a friend who plays. isFake
		/// returns false, so the fallback is TYPE_NONPLAYER.
		/// </summary>
		public int getType ()
		{
			if (isMe ()) {
				return TYPE_PLAYER;
			} else if (isGameplayer ()) {
				return TYPE_FRIEND;
			} else if (isFake ()) {
				return TYPE_VIRTUAL;
			}
			return TYPE_NONPLAYER;
		}
	


		public string zenrilioId ()
		{
			return uid;
		}
	


		public string thirdpartyId ()
		{
			return null;
		}
	

		public string graphicUrl (bool large = true)
		{
			return url;
		}

		/// <summary>
		/// Returns null when offline. On the first call it creates a child object with an
		/// ExternalSprite and adds a size query, so 50 by 50 gives "?width=50&amp;height=50" and a
		/// zero size drops that parameter. Later calls ignore their arguments and return whatever
		/// sprite the ExternalSprite holds.
		/// </summary>
		public Sprite getProfilePicture (Transform parentTrans, int width = 50, int height = 50)
		{
			if (!SystemParameters.isOnline ()) {
				return null;
			}

			if (exSprite == null) {
				string imgURL = url;

				if (width != 0 && height != 0)
					imgURL += "?width=" + width + "&height=" + height;
				else if (width != 0)
					imgURL += "?width=" + width;
				else if (height != 0)
					imgURL += "?height=" + height;

				GameObject profileImageObj = new GameObject ();
				profileImageObj.transform.parent = parentTrans;
				profileImageObj.name = name + " Image";

				exSprite = profileImageObj.AddComponent<ExternalSprite> ();
				exSprite.Width = width;
				exSprite.Height = height;
				exSprite.URL = imgURL;
				//Move the profile picutre so that it doesnt over lap with the button
				profileImageObj.transform.localPosition = new Vector3 (0.1f, 0.2f, -0.1f);
				profileImageObj.transform.localScale = new Vector3 (3, 3, 3);
            
			}
			return exSprite.SpriteImage;
		
		}

		/// <summary>
		/// Like getProfilePicture, but it binds the ExternalSprite to the parent's UI Image. On
		/// later calls it copies a loaded sprite into the Image on the parentTrans passed in, which
		/// may be a different object.
		/// </summary>
		public Sprite getProfilePictureUI (Transform parentTrans, int width = 50, int height = 50)
		{
			if (!SystemParameters.isOnline ()) {
				return null;
			}
			if (exSprite == null) {
				string imgURL = url;

				if (width != 0 && height != 0)
					imgURL += "?width=" + width + "&height=" + height;
				else if (width != 0)
					imgURL += "?width=" + width;
				else if (height != 0)
					imgURL += "?height=" + height;

				GameObject profileImageObj = new GameObject ();
				profileImageObj.transform.SetParent (parentTrans);
				profileImageObj.name = name + " Image";
			
				exSprite = profileImageObj.AddComponent<ExternalSprite> ();
				exSprite.IsUI = true;
				exSprite.Image = parentTrans.gameObject.GetComponent<UnityEngine.UI.Image> ();
				exSprite.Width = width;
				exSprite.Height = height;
				exSprite.URL = imgURL;
				//Move the profile picutre so that it doesnt over lap with the button
				profileImageObj.transform.localPosition = new Vector3 (0.1f, 0.2f, -0.1f);
			} else if (exSprite.SpriteImage != null) {
				UnityEngine.UI.Image imgContainer = parentTrans.gameObject.GetComponent<UnityEngine.UI.Image> ();
				if (imgContainer != null) {
					imgContainer.sprite = exSprite.SpriteImage;
				}
			}
			return exSprite.SpriteImage;
		}

		/// <summary>
		/// Works by polling: the first online call starts a download and returns null, and a call
		/// made after it finishes builds the sprite. The sprite covers the pixels from (0,0) to
		/// width by height, with a bottom-left pivot and 100 pixels per unit.
		/// </summary>
		public Sprite getProfileSprite (int width = 50, int height = 50)
		{
			if (profileSprite == null && SystemParameters.isOnline ()) {
				if (profileSpriteRequest == null) {
					profileSpriteRequest = new WWW (url);
				} else if (profileSpriteRequest.isDone) {
					profileSprite = Sprite.Create (profileSpriteRequest.texture, new Rect (0, 0, width, height), new Vector2 (0, 0), 100);
				}
			}
			return profileSprite;
		}
	


		public bool isGameplayer ()
		{
			return _isGamer;
		}
	
		public bool isFake ()
		{
			return false;
		}

		public bool isMe ()
		{
			return _isMe;
		}

		public string getGender ()
		{
			return gender;
		}

		public bool isOnline ()
		{
			return false;
		}

		/// <summary>
		/// The player's counters live in TrackingStore, and other people's in the loaded tracking
		/// dictionary, with 0 for a missing dictionary or key. Stored values go through a string so
		/// that numbers of any type parse.
		/// </summary>
		public int getTrackingValue (string key)
		{
			if (isMe ()) {
				return TrackingStore.getCounter (key);
			} else if (tracking == null) {
				return 0;
			} else if (!tracking.ContainsKey (key)) {
				return 0;
			}
			return int.Parse (System.Convert.ToString (tracking [key]));
		}

		/// <summary>
		/// Overwrites the counter with num rather than adding to it.
		/// </summary>
		public void changeTrackingValue (string key, int num=1)
		{
			if (tracking == null) {
				tracking = new Dictionary<string, object> ();
			}
			if (isMe ()) {
				TrackingStore.setCounter (key, num);
			} else {
				tracking [key] = num;
			}
		}

		public string getDataValue (string key)
		{
			// null means no user data at all; an empty string means the key is missing.
			if (userData == null) {
				return null;
			}
			if (userData.ContainsKey (key)) {
				return System.Convert.ToString (userData [key], CultureInfo.InvariantCulture);
			}
			return string.Empty;
		}

		public string getCurrency ()
		{
			if (string.IsNullOrEmpty (getDataValue ("currency"))) {
				return "USD";
			}
			return getDataValue ("currency");
		}

		/// <summary>
		/// usd_exchange is used first, as 1/x, so "0.8" gives 1.25. Otherwise currency_exchange
		/// gives 10/x, so "20" gives 0.5. With neither value, or with USD as the currency, the
		/// result is 1. Parsing uses the invariant culture, so "." is the decimal point.
		/// </summary>
		public float getUSDExchangeRate ()
		{
			if (getCurrency () == "USD") {
				return 1;
			}
			string xRate = null;
			float rate;
			if (string.IsNullOrEmpty (getDataValue ("usd_exchange"))) {
				if (string.IsNullOrEmpty (getDataValue ("currency_exchange"))) {
					return 1;
				}
				xRate = getDataValue ("currency_exchange");
				rate = 10 / float.Parse (xRate, CultureInfo.InvariantCulture);
			} else {
				xRate = getDataValue ("usd_exchange");
				rate = 1 / float.Parse (xRate, CultureInfo.InvariantCulture);
			}
			return rate;
		}

		public float getCreditsExchangeRate ()
		{
			// One tenth of the USD rate, so a USD user gets 0.1.
			return getUSDExchangeRate () * 0.1f;
		}

		public void resetTieBreaker ()
		{
			tie = 0;
		}

		/// <summary>
		/// Random.Range with ints excludes the maximum, so tie is 0 to 254, and a draw of 0 is
		/// drawn again on the next call. A friend (type 2) with tie 37 gives 131109, so sorting
		/// groups by type first and breaks ties randomly.
		/// </summary>
		public int tieBreaker ()
		{
			if (tie == 0) {
				tie = UnityEngine.Random.Range (0, 255);
			}
			return tie + (getType () << 16);
		}

		/// <summary>
		/// Only non-players can be invited. Someone never invited has timeInvited 0, so the full
		/// wall time counts as elapsed and the check passes.
		/// </summary>
		public bool canInvite (int cooldown = 86400)
		{
			if (getType () != TYPE_NONPLAYER) {
				return false;
			}
	
			long lastInvite = GameHandler.getWallTime (false) - this.timeInvited ();
	
			if (lastInvite < cooldown) {
				return false;
			}

			return true;
		}

		private bool inBloomFilter (string name)
		{
			return false;
		}
	
		private void addToBloomFilter (string name)
		{
		}

		public int timeInvited ()
		{
			// Gives 0 for the unset value -1, so hasInvited and canInvite read as never invited.
			if (timeInvitedVal > 0) {
				return timeInvitedVal;
			} else {
				return 0;
			}
		}

		public void markInvited ()
		{
			// Stored per friend and as a shared "last_invite" counter, both in wall-time seconds.
			timeInvitedVal = (int)GameHandler.getWallTime (false);
			TrackingStore.setCounter ("last_invite", (int)GameHandler.getWallTime (false));
		}

		public bool hasInvited ()
		{
			return timeInvited () > 0;
		}

		public bool canGift (int cooldown = 86400)
		{
			return canPerformAction ("gift", cooldown);
		}

		public int timeGifted ()
		{
			return getActionTime ("gift");
		}

		public void markGifted ()
		{
			markAction ("gift");
		}

		public bool hasGifted ()
		{
			return hasPerformedAction ("gift");
		}

		public bool canRequest (int cooldown = 86400)
		{
			return canPerformAction ("request", cooldown);
		}

		public int timeRequested ()
		{
			return getActionTime ("request");
		}

		public void markRequested ()
		{
			markAction ("request");
		}

		public bool hasRequested ()
		{
			return hasPerformedAction ("request");
		}

		public void markAction (string action)
		{
			// The key joins action and Facebook id, for example action gift and id 123 give
			// "friend_action_gift_123". Friends with a null id share one key.
			TrackingStore.setCounter ("friend_action_" + action + '_' + facebookId (), (int)GameHandler.getWallTime (false));
		}
	
		public int getActionTime (string action)
		{
			return TrackingStore.getCounter ("friend_action_" + action + '_' + facebookId ());
		}
	
		public bool canPerformAction (string action, int cooldown = 86400)
		{
			// A never-performed action reads as time 0, so it passes the cooldown check.
			return GameHandler.getWallTime (false) - getActionTime (action) >= cooldown;
		}
	
		public bool hasPerformedAction (string action)
		{
			return getActionTime (action) > 0;
		}

		/// <summary>
		/// Fields are filled in order: the nested "message" section first, then top-level keys
		/// override it, and each userData "name" overrides the name before it. Gender is taken only
		/// once. Tracking is kept only for other people. "fbuid" goes through Convert.ToString
		/// because it may not be a string, and any known Facebook id replaces url with its Graph
		/// picture address.
		/// </summary>
		public void load (Dictionary<string, object> data, bool isMe = false, bool isGamer = true)
		{
			if (!isMe && data.ContainsKey ("tracking")) {
				tracking = (Dictionary<string,object>)data ["tracking"];
			}
			if (data.ContainsKey ("message")) {
				Dictionary<string, object> secData = (Dictionary<string, object>)data ["message"];
				if (secData != null) {
					name = (string)secData ["name"];
					url = (string)secData ["url"];
					uid = (string)secData ["uid"];
					if (secData.ContainsKey ("fbuid")) {
						fbID = System.Convert.ToString (secData ["fbuid"]);
					} else if (secData.ContainsKey ("id")) {
						fbID = (string)secData ["id"];
					}
					if (secData.ContainsKey ("userData")) {
						userData = (Dictionary<string, object>)secData ["userData"];
						if ((gender == null) && userData.ContainsKey ("gender")) {
							gender = (string)userData ["gender"];
						}

						if (userData.ContainsKey ("name")) {
							name = (string)userData ["name"];
						}

						if ((fbID == null) && userData.ContainsKey ("fb_id")) {
							fbID = (string)userData ["fb_id"];
						}
					}
				}
			}
			_isGamer = isGamer;
			_isMe = isMe;
			if (data.ContainsKey ("name")) {
				name = (string)data ["name"];
			}
			if (data.ContainsKey ("url")) {
				url = (string)data ["url"];
			}
			if (data.ContainsKey ("uid")) {
				uid = (string)data ["uid"];
			}
			if (data.ContainsKey ("fbuid")) {
				fbID = System.Convert.ToString (data ["fbuid"]);
			} else if (data.ContainsKey ("id")) {
				fbID = (string)data ["id"];
			}

			if (data.ContainsKey ("userData")) {
				userData = (Dictionary<string, object>)data ["userData"];
				if ((gender == null) && userData.ContainsKey ("gender")) {
					gender = (string)userData ["gender"];
				}
				if (userData.ContainsKey ("name")) {
					name = (string)userData ["name"];
				}

				if ((fbID == null) && userData.ContainsKey ("fb_id")) {
					fbID = (string)userData ["fb_id"];
				}
			}
		
			if (fbID != null) {
				url = "http://graph.facebook.com/" + fbID + "/picture";
			}

			if (!isMe) {
				Debug.Log ("FRIEND: " + name + ", url: " + url + ", fbID: " + fbID);
			}
		}

	
	}
}
