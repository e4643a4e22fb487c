/*
 * Handles both sending and receiving app requests through one shared instance. On the send side,
 * the send methods record the target friends, join their Facebook ids into a comma-separated
 * string and hand off to sendRequest. sendRequest stores the pending request, title, recipients
 * and marking flag, then showRequestWindow calls FacebookConnect.appRequest with handleResponse as
 * the callback. handleResponse marks the recipients through markingFriends, or clears the pending
 * request when no recipients come back. On the receive side, requestRequests fetches pending
 * requests into playerRequests, which rebuilds giftList and hands it to the registered callback;
 * deleteRequests removes items from that list and deletes them remotely.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using library.data;
using library.sys;

namespace library.social {	
	public class RequestManager
	{	
		/// <summary>
		/// Receives the whole rebuilt list each time requests are loaded, which may be an empty
		/// list.
		/// </summary>
		public delegate void requestCallbackFctn(List<RequestItem> items);

		private static RequestManager instance; 

		private requestCallbackFctn requestCallback;
		/// <summary>
		/// Set to false when a dialog opens and to true only when a response names recipients.
		/// </summary>
		private bool requestSentComplete;
		/// <summary>
		/// Holds the friends passed to the last send call. markingFriends searches it for
		/// recipients FriendManager does not know, and handleResponse clears it after each
		/// response.
		/// </summary>
		private List<Friend> lastUserRequests;
		private List<RequestItem> giftList;
		private bool markOnComplete;
		private string currentRecipients;
		/// <summary>
		/// The request whose dialog is open; handleResponse leaves it set on success so
		/// markingFriends can read its type.
		/// </summary>
		private RequestItem currentRequest;
		private string currentTitle;
		/// <summary>
		/// The previous request kept by clearCurrentRequest; markingFriends uses it when
		/// currentRequest is null.
		/// </summary>
		private RequestItem lastRequest;
		
		// faking remote data
		private Dictionary<string, object> fakeRequestObj;
		
		public RequestManager()
		{
		}

        public static RequestManager getInstance()
        {
			if(instance == null) {
				instance = new RequestManager();
			}
            return instance;
        }
		
		public bool requestSent() {
			return requestSentComplete;
		}
		
		public void setGiftListCallback(requestCallbackFctn requestCallbackFctn) {
			requestCallback = requestCallbackFctn;
		}
		
		#region debug 
		
		public Dictionary<string, object> createFakeRequest() {
			Dictionary<string, object> objectData = new Dictionary<string, object>();
			
			return objectData;
		}
		
		/// <summary>
		/// Builds a response dictionary in the shape playerRequests reads, keyed "0", "1", … with
		/// one gift entry per key holding a random id, a "from" sender, the type name, a base64
		/// payload and a message. The count is requests.Count when a list is given and 10
		/// otherwise.
		/// </summary>
		public void fakeRequests(List<RequestItem> requests = null, int delay = 2000) {
			fakeRequestObj = new Dictionary<string, object>();
			int quantity = 10;
			
			if (requests != null) {
				quantity = requests.Count;
			}
			
			for (int i=0; i < quantity; i++) 
			{
				Dictionary<string, object> sender = new Dictionary<string, object>();
				
				sender["id"] = UnityEngine.Random.Range(4369,65535);
				
				Dictionary<string, object> fromData = new Dictionary<string, object>();
				fromData.Add("id", i);
				fromData.Add("name", "Fakey Fakington");
				
				sender["from"] = fromData;
				
				RequestItem ri = new RequestItem();
				ri.setType(RequestItem.TYPE_GIFT);
				ri.setObjectId(12);
				ri.setObjectQuantity(2);
				ri.setMessage("Here is a test request!");
				
				sender["type"] = ri.getTypeName();
				// Each item is local, so getEncodedData encodes its type, id 12 and quantity 2
				// into the payload that parseRequestResponse later decodes.
				sender["data"] = ri.getEncodedData();
				sender["message"] = ri.getMessage();
				
				fakeRequestObj[Convert.ToString(i)] = sender;
			}
		}
		
		/// <summary>
		/// Feeds the built dictionary through the same path as a real response. Before fakeRequests
		/// has run the dictionary is null, and playerRequests logs an error.
		/// </summary>
		public void HandleFakeRequest () {
			playerRequests(fakeRequestObj);
		}

		#endregion
		
		private void playerRequests (Dictionary<string, object> contents) {
			try
			{
				// giftList is replaced before the null check, so a null response still empties the
				// list, without calling the callback.
				giftList = new List<RequestItem>();
				
				if (contents == null) {
					Debug.LogError("gift list had null contents");
					return;
				}
                foreach(KeyValuePair<string, object> entry in contents)
                {
					// Every value must be a dictionary; otherwise the cast throws
					// InvalidCastException, which the UnityException handler does not catch.
					Dictionary<string, object> data = (Dictionary<string, object>)contents[entry.Key];
					
					RequestItem requestItem = new RequestItem();
					requestItem.parseRequestResponse(data);
					
					giftList.Add(requestItem);
                }
				if (requestCallback != null) {
					requestCallback(giftList);
				}
			}
			catch (UnityException e)
			{ 
				Debug.LogError("error on processing request list");
				Debug.LogError(e);
			}
		}
        
        /// <summary>
        /// Getter function for the available requests list
        /// </summary>
        
		public List<RequestItem>getRecievedRequests() {
			return giftList;
		}

		/// <summary>
		/// Wraps one item so single and bulk deletion share the same path.
		/// </summary>
		public void deleteRequest(RequestItem item) {
			List<RequestItem> items = new List<RequestItem>();
			items.Add(item);
			deleteRequests(items);
		}

		public void deleteRequests(List<RequestItem> items) {
            Debug.Log("deleting requests");
			try
			{
                Debug.Log("********************* ITEMS TO DELETE COUNT: " + (items != null ? items.Count : 0) + "****************");
                
                if (items == null || items.Count == 0) 
				{
					return;
				}
				// a copy, so deleting the very list held in giftList still reaches every item
				items = new List<RequestItem>(items);
				Dictionary<string, object> typeCounts = new Dictionary<string, object>();
				// Null entries are skipped. Each other item is removed from giftList if present,
				// and its id is sent to FacebookConnect for deletion whether or not it was in the
				// list.
				for (int i = 0; i < items.Count; i++) { 
					RequestItem item = items[i];
					
					if (item != null) {
						if (giftList != null && giftList.IndexOf(item) != -1) {
							giftList.Remove(item);
						}
						if (!typeCounts.ContainsKey(item.getTypeName())) {
							typeCounts[item.getTypeName()] = 1;
						} else {
							typeCounts[item.getTypeName()] = Int32.Parse(Convert.ToString(typeCounts[item.getTypeName()])) + 1;
						}
						Debug.Log("********************** Delete: " + item.getId()+"**************************************");
                        FacebookConnect.getInstance().deleteFacebookRequest(item.getId());
					}
				}
			} catch (UnityException e) {
				Debug.LogWarning(e);
			}
		}
		
		/// <summary>
		/// This is the callback given to appRequest. A "to" entry means the request went out, and
		/// its comma-separated ids go to markingFriends while currentRequest is still set. A
		/// missing "to" or a null response clears the pending request. lastUserRequests is dropped
		/// in every case.
		/// </summary>
		public void handleResponse(IDictionary<string, object> responseData) {
			if (responseData != null) {
				if (responseData.ContainsKey("to")) {
					requestSentComplete = true;
					
					Debug.Log("request response" + responseData["to"]);
					string[] recipients = responseData["to"].ToString().Split(new char[] {','});
					
					markingFriends(recipients);
				} else {
					requestSentComplete = false;

					clearCurrentRequest();
					Debug.Log("request response cancelled" + responseData);
				}

                Debug.Log("******************************************************************");
			} else { 
				Debug.LogWarning("request response was null");
				clearCurrentRequest();
			}
			
			Debug.Log("LastUsers: " + lastUserRequests + " MarkOnComplete: " + markOnComplete + " LastRequest: " + lastRequest);
			lastUserRequests = null;
		}

		/// <summary>
		/// Does nothing unless the last send asked for marking. Each id is resolved through
		/// FriendManager, then through the friends passed to the send. Non-players are marked
		/// invited. Players are marked gifted or requested by the type of currentRequest, or of
		/// lastRequest when that is null; with no request at all, a found friend is marked gifted.
		/// Invite and response requests to a player mark nothing.
		/// </summary>
		protected void markingFriends(string[] users)
		{
			Debug.Log("FRIENDS IDS TO MARK: " + users);
			
			if ( markOnComplete && users != null) { 
				for (int i=0; i<users.Length; i++) { 
					string id = users[i];
					Friend f = FriendManager.getInstance().getFriendByFBId(id);
					
					if (f == null && lastUserRequests != null) {
						for (int j=0; j<lastUserRequests.Count; j++) {
							if (lastUserRequests[j].facebookId() == id) {
								f = lastUserRequests[j];
								break;
							}
						}
					}
					
					if (f != null && f.getType() == Friend.TYPE_NONPLAYER) {
						Debug.Log("marking " + f.fullName() + " as invited");
						f.markInvited();
						continue;
					}
					
					RequestItem ritem = currentRequest;
					
					if (ritem == null) {
						ritem = lastRequest;
					}
					
					if (ritem != null) {
						if (ritem.getType() == RequestItem.TYPE_GIFT &&
								f != null ) { 
							Debug.Log("marking " + f.fullName() + " as gifted");
							f.markGifted();
						} else if (ritem.getType() == RequestItem.TYPE_REQUEST &&
						           f != null ) {
							Debug.Log("marking " + f.fullName() + " as requested");
							f.markRequested();
						}
					} else if (f != null) {
						Debug.Log("marking " + f.fullName() + " as gifted");
						f.markGifted();
					}
				}
			}
		}

		public void requestRequests() {
            FacebookConnect.getInstance().getAppRequest(playerRequests);
		}
		
		private string escapeString(string input) {
			return input.Replace("/(['\\])/g", "\\$1");
		}
		
		/// <summary>
		/// Joins ids with commas and no trailing separator: friends with ids 11, 22 and 33 give
		/// "11,22,33", and null or empty input gives "".
		/// </summary>
		private string getUserIdString(List<Friend> users) {
			if (users == null || users.Count == 0) {
				return string.Empty;
			}
			
			string str = string.Empty;
			
			for (int i=0; i < users.Count; i++) { 
				str += users[i].facebookId();
				
				if (i != users.Count-1) {
					str += ',';
				}
			}
			
			return str;
		}
		
		/// <summary>
		/// Sends a fixed invite item with object id 1 and quantity 1, and with no graph key or test
		/// group.
		/// </summary>
		public bool sendBasicRequest(List<Friend> users, bool markOnComplete=true) {
			RequestItem r = new RequestItem();
			r.setMessage("Basic Basic");
			r.setObjectId(1);
			r.setObjectQuantity(1);
			r.setWindowTitle("Basic Gift");
			r.setOpenGraphKey(null);
			r.setTestGroup(null);
			r.setType(RequestItem.TYPE_INVITE);
			
			lastUserRequests = users;
			string userIDString = getUserIdString(users);
			return sendRequest(r, r.getWindowTitle(), userIDString, markOnComplete);
		}
		
		// generic requests
		public bool sendRequestItem(string key, List<Friend> users, Dictionary<string, object> _params=null, bool markOnComplete=true)
		{
			// Returns false without opening a dialog when the factory cannot build the request.
			RequestItem r = GraphObjectFactory.getInstance().getRequest(key, _params);
			if (r == null) {
				return false;
			}
			
			lastUserRequests = users;
			
			string userIDString = getUserIdString(users);
			return sendRequest(r, r.getWindowTitle(), userIDString, markOnComplete);
		}
		
		public bool sendUserRequest(RequestItem request, List<Friend> users, bool markOnComplete=true) {
			lastUserRequests = users;
			
			string userIDString = getUserIdString(users);
			return sendRequest(request, request.getWindowTitle(), userIDString, markOnComplete);
		}

		public bool sendUserInvite(string windowTitle, string text, List<Friend> users, bool markOnComplete=true) {
			lastUserRequests = users;
			
			string userIDString = getUserIdString(users);
			return sendInvite(windowTitle, text, userIDString, markOnComplete);
		}
		
		/// <summary>
		/// Keeps the cleared request in lastRequest so later marking can still read its type;
		/// recipients and title are dropped.
		/// </summary>
		private void clearCurrentRequest() {
			if (currentRequest != null) {
				lastRequest = currentRequest;
			}
			currentRecipients = null;
			currentRequest = null;
			currentTitle = null;
		}
		
		private bool showRequestWindow() {
			RequestItem request = currentRequest;
			string title = currentTitle;
			string recipients = currentRecipients;
		
			if (currentRecipients == null) {
				currentRecipients = string.Empty; 
			}
			
			// Recipients are filtered to ids that FriendManager knows. If none remain, validUsers
			// stays null and that null is passed to appRequest. An empty recipient string splits
			// into one empty id.
			string[] users = currentRecipients.Split(new char[] {','});
			string[] validUsers = null;
			
			if (users.Length > 0) {
				List<string> valid = new List<string>();
				
				for (int i=0; i<users.Length; i++)
				{
					Friend f = FriendManager.getInstance().getFriendByFBId(users[i]);
					if (f != null) {
						valid.Add(users[i]);
					}
				}
				
				if (valid.Count > 0) {
					validUsers = valid.ToArray();
				}
			}
			
			try
			{
				// Reset before the call so requestSent reports false until handleResponse sees
				// recipients.
				requestSentComplete = false;
				Debug.Log("--- creating new gift ---");
				Debug.Log("window title: " + title);
				Debug.Log("--------------------------");
				Debug.Log("* Message: " + request.getMessage());
				Debug.Log("* Title: " + title);
				Debug.Log("* User: " + recipients);
				Debug.Log("* Data: " + request.getEncodedData());
				Debug.Log("* WindowTitle: " + title);
				Debug.Log("* OpenGraphId: " + request.getOpenGrapId());


                // getEncodedData runs here, so a local item is encoded at this moment with its
                // current fields.
                FacebookConnect.getInstance().appRequest(request.getMessage(), request.getOpenGrapId(), validUsers, request.getEncodedData(), title, request.getAction(), handleResponse);
			} catch (UnityException e) { 
				Debug.LogWarning(e);
			}
			
			// Returns true whether or not the call threw a UnityException; only a factory failure
			// in sendRequestItem yields false.
			return true;
		} 
		
		/// <summary>
		/// Overwrites any pending request, so a second send before handleResponse runs replaces the
		/// request that markingFriends will use.
		/// </summary>
		public bool sendRequest(RequestItem request, string windowTitle, string user="", bool markOnComplete=true) {
			this.markOnComplete = markOnComplete;
			currentTitle = windowTitle;
			currentRequest = request;
			currentRecipients = user;
			
			return showRequestWindow();
		}
		
		/// <summary>
		/// The invite carries no object id, quantity or graph key, so its payload encodes zeros and
		/// empty strings.
		/// </summary>
		public bool sendInvite(string windowTitle, string text, string user="", bool markOnComplete=true) {
			RequestItem request = new RequestItem();
			request.setType(RequestItem.TYPE_INVITE);
			request.setMessage(text);
			request.setWindowTitle(windowTitle);
			return sendRequest(request, windowTitle, user, markOnComplete);
		}

		/// <summary>
		/// Builds a local item without sending it; pass it to sendUserRequest or sendRequest to
		/// open the dialog.
		/// </summary>
		public RequestItem createRequest(string message, int type, int objectId, int objectQuantity ) {
			RequestItem r = new RequestItem();
			r.setMessage(message);
			r.setType(type);
			r.setObjectId(objectId);
			r.setObjectQuantity(objectQuantity);
			return r;
		}
	}
}
