/*
 * Keeps two shared lists of Friend objects, friends who play and friends who can be invited, each
 * filled from a dictionary of per-person entries, and looks people up by Facebook id. The getters
 * return the live lists, so reloading changes what callers already hold.
 */
namespace library.social
{
	using System.Collections.Generic;
	using UnityEngine;
	using library.game;



	public class FriendManager
	{
		private static FriendManager instance;
	
		private List<Friend> invitableFriends;
		private List<Friend> friends;
	

	
	
		public FriendManager ()
		{
			invitableFriends = new List<Friend> ();
			friends = new List<Friend> ();
		}

		public static FriendManager getInstance ()
		{
			if (instance == null) {
				instance = new FriendManager ();
			}
			return instance;
		}


		/// <summary>
		/// Loads only when "friend" holds a dictionary; a list value is skipped and the existing
		/// friends stay as they are.
		/// </summary>
		public void loadFriends (Dictionary<string, object> jsonData)
		{
			Debug.Log ("LOADING FRIENDS LIST: ");
			if (jsonData.ContainsKey ("friend") && jsonData ["friend"].GetType () != typeof(List<System.Object>)) {
				Dictionary<string, object> friendObject = (Dictionary<string, object>)jsonData ["friend"];
				loadFriendsFromData (friendObject, friends);
			}
		}

		public void loadInvitableFriends (Dictionary<string, object> friendObj)
		{
			loadFriendsFromData (friendObj, invitableFriends);
		}


		/// <summary>
		/// A null friendObj leaves the list untouched, and a null list means friends. Otherwise the
		/// list is cleared before refilling, and the keys are ignored while each value must be a
		/// dictionary.
		/// </summary>
		protected void loadFriendsFromData (Dictionary<string, object> friendObj, List<Friend> friendList = null)
		{
			if (friendObj != null) {
				if (friendList == null) {
					friendList = friends;
				}
				friendList.Clear ();
				foreach (KeyValuePair<string, object> pair in friendObj) {
					Dictionary<string, object> friendData = (Dictionary<string, object>)friendObj [pair.Key];
					Friend f = new Friend ();
					
					// Every entry is loaded as non-self: invitable friends as non-players, the rest as gamers.
					f.load (friendData, false, friendList != invitableFriends);
					friendList.Add (f);
				}
			}
		}

		public List<Friend> getFriends ()
		{
			return friends;
		}

		public List<Friend> getInvitableFriends ()
		{
			return invitableFriends;
		}

		/// <summary>
		/// Searches friends and then invitableFriends, and returns null when the id is null or
		/// matches no one.
		/// </summary>
		public Friend getFriendByFBId (string id)
		{
			if (id == null) {
				return null;
			}
			for (int i = 0; i < friends.Count; i++) {
				Friend f = friends [i];
				if (f.facebookId () == id) {

					return f;
				}
			}
			// Then the invitable friends, so invites reach them and their answers mark them.
			return invitableFriends.Find (f => f.facebookId () == id);
		}
	}
}
