/*
 * Wraps the Facebook Unity SDK behind one lazily created instance: it initialises the SDK, logs in
 * with read permissions, fetches and sends app requests, shares links, posts Graph API calls,
 * sends mobile app invites and runs web purchases as page JavaScript. Callers register callbacks
 * through init, setRequestCallback, setAppInvCallback and getAppRequest. These are static fields,
 * so all instances share them and a later registration overwrites an earlier one. SDK results
 * arrive in private handlers, which log them and forward them to those callbacks. A second path
 * queues JSON messages and sends them as GET requests to a configured URL, in coroutines hosted by
 * a surrogate MonoBehaviour.
 */
namespace library.social
{
	using Facebook.Unity;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;

	public class FacebookConnect
	{

		public static string versionNumber = "v2.3";

		/// <summary>
		/// Set by setFacebookPermissions; -1 until then, and hasFacebookPermission counts only
		/// values above zero as granted.
		/// </summary>
		private static int permissionPublicProfileEnabled = -1;
		private static int permissionPublishActions = -1;
		private static int permissionUserFriends = -1;

		public enum FBAPP_EVENTNAME
		{
			ACHIEVEDLEVEL,
			ACTIVATEDAPP,
			INITIATEDCHECKOUT,
			PURCHASED}
		;

		public enum FacebookPermissions
		{
			ProfileEnabled,
			PublishActions,
			UserFriends}
		;

		public delegate void PurchaseCompleteCallbackFctn (string responseText);

		public delegate void playerRequestFtn (Dictionary <string,object> contents);

		public delegate void  handleLogginFtn ();

		public delegate void handleRequestsFtn (IDictionary<string,object> requestData);

		/// <summary>
		/// Numeric codes written into the queued messages' type field; DELETEREQUESTS takes the
		/// next value, 23.
		/// </summary>
		private enum AjaxTypes
		{
			APPREQUEST = 22,
			DELETEREQUESTS
		}
		;

		/// <summary>
		/// Hosts the coroutines for queued messages, because this class is not a MonoBehaviour; it
		/// must be set through Surrogate before buildAjaxRequest runs, since StartCoroutine is
		/// called on it.
		/// </summary>
		protected
		MonoBehaviour surrogate;
		private static FacebookConnect instance;

		private static playerRequestFtn playerRequestCallback;
		private static handleLogginFtn handleLogInCallback;
		private static FacebookDelegate<IAppInviteResult> appInvCallback;
		private static handleRequestsFtn handleRequestsCallback;
		/// <summary>
		/// The read permissions that LogIn asks for.
		/// </summary>
		private List<string>perms=new List<string>(){"public_profile", "email", "user_friends"};
		string _FBID = string.Empty;
		string _ACCESSTOKEN = string.Empty;
		protected WWW lastWWW;
		protected string ajaxUrl = string.Empty;
		/// <summary>
		/// Serialised messages waiting for sendAjaxCall, oldest first.
		/// </summary>
		private IList<string> messageQueue;

		private string sid;
		private string uid;
		protected static PurchaseCompleteCallbackFctn purchaseCompleteCallback;


		public FacebookConnect ()
		{
			messageQueue = new List<string> ();

			Debug.Log ("Permission Test: " + perms);
			Debug.Log ("FBID AND ACCESS TOKEN NULL: " + _FBID + " , " + _ACCESSTOKEN + ", THIS IS OK.");
		}
	
	
		public MonoBehaviour Surrogate {

			set {
				surrogate = value;
			}
		}

		public void configAjax (string newSid, string newUid, string url)
		{
			sid = newSid;
			ajaxUrl = url;
			uid = newUid;
		}

		/// <summary>
		/// Creates the shared instance on first call and returns the same one after that.
		/// </summary>
		public static FacebookConnect getInstance ()
		{
			if (instance == null) {
				instance = new FacebookConnect ();

			}

			return instance;
		}
	
		/// <summary>
		/// Starts a login only when no user is logged in; the SDK then calls LoginCallback, which
		/// runs the callback stored by init.
		/// </summary>
		public void LogIn (string fbID = "", string accessToken = "")
		{
			Debug.Log ("###### Try and LogIn..... ######");
			if (!FB.IsLoggedIn) {
				Debug.Log ("###### LogIn NOW!..... ######");
				FB.LogInWithReadPermissions (perms, LoginCallback);
			} else {
				Debug.Log ("######   Already Logged IN   #####");
			}
		
		}

		public void LogOut ()
		{

			if (FB.IsLoggedIn) {
				FB.LogOut ();
			}

		}
	
		public bool isLoggedIn ()
		{
			return FB.IsLoggedIn;
		}

		/// <summary>
		/// Prefers the user id on the SDK's current access token and falls back to the uid given to
		/// configAjax when there is no token.
		/// </summary>
		public string getUserId ()
		{
			if (Facebook.Unity.AccessToken.CurrentAccessToken != null) {
				return Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
			}
			return uid;
		}

		public string getAccessToken ()
		{
			return Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		}

		/// <summary>
		/// Calls FB.Init only once, with SetInit and OnHideUnity as handlers, but stores the
		/// callback on every call, so a later login also reports through it.
		/// </summary>
		public void init (handleLogginFtn callback)
		{
			if (!FB.IsInitialized) {

				Debug.Log ("initialising FB.Init");

				FB.Init (SetInit, OnHideUnity);
			
				Debug.Log ("initialised FB.Init");
			}
			handleLogInCallback = callback;
		}

		public void setRequestCallback (handleRequestsFtn requestCallback)
		{
			handleRequestsCallback = requestCallback;
		}

		public void setAppInvCallback (FacebookDelegate<IAppInviteResult> callback)
		{
			appInvCallback = callback;
		}

		/// <summary>
		/// A null callback keeps the one already stored. When _FBID is empty the query is
		/// "me/apprequests". The Graph result goes to appRequestCallback, which flattens it for the
		/// callback.
		/// </summary>
		public void getAppRequest (playerRequestFtn callback)
		{
			if (callback != null) { 
				playerRequestCallback = callback; 
			}
			string qry = _FBID;
			if (string.IsNullOrEmpty (_FBID))
				qry = "me";
           
			qry += "/apprequests";

			// run the request
			FB.API (qry, Facebook.Unity.HttpMethod.GET, appRequestCallback);
		}

	
		/// <summary>
		/// The dialog result goes to requestResponse. A non-null callback replaces the shared
		/// request callback that requestResponse calls.
		/// </summary>
		public void appRequest (string message, string openGraphId, string[] recipients, string encodedData, string windowTitle, OGActionType action, handleRequestsFtn callback = null)
		{
			FB.AppRequest (message, recipients, null, null,null, encodedData, windowTitle, requestResponse);
			if (callback != null) {
				handleRequestsCallback = callback;
			}	
		
		}

		/// <summary>
		/// Shares a fixed app link. The caption is prefixed with "FEEDPOST: ", and the
		/// publish-permission check only appears in the log.
		/// </summary>
		public void postFeed (string linkCaptionText, string linkTitle)
		{
			Debug.Log ("Access Token : " + AccessToken.CurrentAccessToken);
		
			bool hasPermission = hasFacebookPermission (FacebookPermissions.PublishActions);
			
			string link = "http://apps.facebook.com/";
			link += "evilisland/";
			Debug.Log ("FEEDPOST LINK: " + link + ", HasPermission: " + hasPermission);
		
			Dictionary<string,string> dataObj = new Dictionary<string, string> ();
			dataObj.Add ("linkCaption", "FEEDPOST: " + linkCaptionText);
			dataObj.Add ("linkName", linkTitle);
			dataObj.Add ("link", link);
		
			UriBuilder urlBuilder = new UriBuilder (link);
			string linkMsg = "FEEDPOST: " + linkCaptionText;

			FB.ShareLink (urlBuilder.Uri, linkTitle, linkMsg, null, null);
		

		}

		/// <summary>
		/// Runs only while logged in. The call is put right after the version segment, so
		/// callString has to start with a slash. Results are only logged, by OpenGraphCallback.
		/// </summary>
		public void facebookAPICall (string callString, Dictionary<string, string> parameters = null)
		{

			if (FB.IsLoggedIn) {
				Debug.Log (HttpMethod.POST.ToString () + "CALL: " + callString);
				if (parameters == null) {
					FB.API ("/" + versionNumber + callString, Facebook.Unity.HttpMethod.POST, OpenGraphCallback);
				} else {
					FB.API ("/" + versionNumber + callString, Facebook.Unity.HttpMethod.POST, OpenGraphCallback, parameters);
				}
			}

		}

		protected void OpenGraphCallback (IResult result)
		{
			if (result.Error != null) {
				Debug.Log ("Error: " + (result.Error.Length > 0 ? result.Error : "NONE"));
			}
			if (result.RawResult != null) {
				Debug.Log ("Result: " + result.RawResult);
			}
		}

		public void deleteFacebookRequest (string itemId)
		{
			// Asks for deletion with a GET plus a method=delete query parameter; the outcome is
			// only logged.
			FB.API ("/" + itemId + "?method=delete", Facebook.Unity.HttpMethod.GET, DeletedRequestsCallback);

		}

		/// <summary>
		/// Turns the "data" list into a dictionary keyed by position, so two pending requests
		/// arrive as "data0" and "data1". A result with no "data" key reaches no callback.
		/// </summary>
		private void appRequestCallback (IGraphResult result)
		{
			if (result != null) {
				IDictionary<string,object> ResultDict = result.ResultDictionary;
				if (ResultDict.ContainsKey ("data")) {
					List<System.Object> dataList = (List<System.Object>)ResultDict ["data"];
					
					Dictionary<string,object> messageObj = new Dictionary<string,object> ();
					for (int count=0; count<dataList.Count; count++) {
						messageObj.Add ("data" + count, dataList [count]);
					}
					if (playerRequestCallback != null) {
						playerRequestCallback (messageObj);
					}
				}
			}
		}


		private void DeletedRequestsCallback (IGraphResult fbresult)
		{
			Debug.Log ("ERROR: " + fbresult.Error);
			Debug.Log ("Deleted Requests");
		}

		/// <summary>
		/// Runs once the SDK finishes initialising. If a session already exists, it fires the login
		/// callback at once so no second login is needed.
		/// </summary>
		protected void SetInit ()
		{
			Debug.Log ("SetInit");
			if (FB.IsLoggedIn) {
				Debug.Log ("Already logged in");
				if (handleLogInCallback != null) {
					handleLogInCallback ();
				}
			}
		
		}

		/// <summary>
		/// Pauses the game with timeScale 0 while the game is hidden, and sets timeScale back to 1,
		/// rather than to any earlier value, when it is shown again.
		/// </summary>
		protected void OnHideUnity (bool isGameShown)
		{
			Debug.Log ("OnHideUnity");
			if (!isGameShown) {
				// pause the game - we will need to hide
				Time.timeScale = 0;
			} else {
				// start the game back up - we're getting focus again
				Time.timeScale = 1;
			}
		}
	
		/// <summary>
		/// Calls the login callback whether the login succeeded, was cancelled or failed, so the
		/// callback has to check FB.IsLoggedIn itself.
		/// </summary>
		public void LoginCallback (IResult result)
		{
			Debug.Log ("LoginCallback");
			Debug.Log ("INFO: cancelled=" + result.Cancelled + ", error=" + result.Error);
		
			if (handleLogInCallback != null) {
				handleLogInCallback ();
			}
		}

		/// <summary>
		/// An error is logged and no callback runs. A null response still calls the request
		/// callback, with null, so callers must handle null data.
		/// </summary>
		public void requestResponse (IResult response)
		{
			if (response != null) {
				Debug.Log ("******************************************************************");
				Debug.Log ("request response" + response);
				if (response.Error != null) {
					Debug.Log ("ERROR: " + response.Error);
					return;
				} else {
                    

					Debug.Log ("Response: " + response.RawResult);
					IDictionary<string,object> requestData = response.ResultDictionary;
					if (handleRequestsCallback != null) {
						handleRequestsCallback (requestData);
					}
				}
			} else {
				Debug.LogWarning ("request response was null" + response);
				if (handleRequestsCallback != null) {
					handleRequestsCallback (null);
				}
			}
		}

		public void appInviteMobile (string mobileAppURL, string message = "")
		{

			// new Uri throws UriFormatException for a relative or malformed string; the invite
			// result goes to the callback set by setAppInvCallback.
			Uri appURL = new Uri (mobileAppURL);
			FB.Mobile.AppInvite (appURL, null, appInvCallback);
		}

		public static void logEventToFacebook (FBAPP_EVENTNAME eventName, float eventAmount)
		{
		}

		public static void logPurchaseToFacebook (float amount, string currencyCode)
		{
		}


		/// <summary>
		/// ACHIEVEDLEVEL is covered by the default branch, so it and any value not listed map to
		/// the achieved-level name.
		/// </summary>
		protected static string convertEnumEventNameToString (FBAPP_EVENTNAME name)
		{
			switch (name) {
                
			default:
				return "FBAppEventNameAchievedLevel";
			case FBAPP_EVENTNAME.ACTIVATEDAPP:
				return "FBAppEventNameActivatedApp";
            case FBAPP_EVENTNAME.INITIATEDCHECKOUT:
				return "FBAppEventNameInitiatedCheckout";
			case FBAPP_EVENTNAME.PURCHASED:
				return "FBAppEventNamePurchased";
                
			}
		}

		public void setFacebookPermissions (int publicProfileEnabled, int publishActions, int userFriends)
		{			
			//Public Profile are required
			//Pulish Actions is required for PostFeed Objects
			//User Friends are required for getting a users facebook friends
			permissionPublicProfileEnabled = publicProfileEnabled;
			permissionPublishActions = publishActions;
			permissionUserFriends = userFriends;
			Debug.Log ("Facebook Permissions: " + permissionPublicProfileEnabled + ", " + permissionPublishActions + ", " + permissionUserFriends);
		}

		/// <summary>
		/// For example, after setFacebookPermissions(1, 0, 1), PublishActions gives false because
		/// only values above zero count, and any flag never set stays -1 and gives false.
		/// </summary>
		protected static bool hasFacebookPermission (FacebookPermissions permission)
		{
			int facebookPermissionCheckValue = -1;
			switch (permission) {
                
			case FacebookPermissions.ProfileEnabled:
				facebookPermissionCheckValue = permissionPublicProfileEnabled;
				break;
			case FacebookPermissions.PublishActions:
				facebookPermissionCheckValue = permissionPublishActions;
				break;
			case FacebookPermissions.UserFriends:
				facebookPermissionCheckValue = permissionUserFriends;
				break;
                
			}
			return facebookPermissionCheckValue > 0;
		}

		/// <summary>
		/// Builds a JSON message carrying the type code, token, Facebook id and sid, plus uid and
		/// deleteIds when they are present, queues it and starts a sending coroutine on surrogate.
		/// </summary>
		private void buildAjaxRequest (AjaxTypes type, string deleteRequests = null)
		{
			Dictionary<string, object> message = new Dictionary<string, object> ();
			message.Add ("type", ((int)type).ToString ());
			message.Add ("access_token", getAccessToken ());
			message.Add ("fbid", getUserId ());
			message.Add ("sid", sid);

			if (!string.IsNullOrEmpty (uid)) {
				message.Add ("uid", uid);
			}
			if (deleteRequests != null) {
				message.Add ("deleteIds", deleteRequests);
			}

			library.data.JsonSerialiser ser = new library.data.JsonSerialiser ();
			string jsonMessage = ser.serialise (message);
			//Do the call
			messageQueue.Add (jsonMessage);
			surrogate.StartCoroutine (sendAjaxCall ());
		}

		/// <summary>
		/// Takes the oldest queued message, URL-escapes it, appends it to ajaxUrl and waits for the
		/// WWW download. A non-empty reply is deserialised and passed to playerRequestCallback. If
		/// messages remain afterwards, it starts another coroutine for the next one.
		/// </summary>
		private IEnumerator sendAjaxCall ()
		{
			if (lastWWW != null && !lastWWW.isDone) {
				yield return null;
			}
			if (messageQueue.Count > 0) {
				string ajaxJson = messageQueue [0];
				messageQueue.RemoveAt (0);
				Debug.Log ("SEND AJAX REQUEST");
				ajaxJson = WWW.EscapeURL (ajaxJson);
				lastWWW = new WWW (ajaxUrl + ajaxJson);
                
				yield return lastWWW;
                
				if ((lastWWW.text != null) && (lastWWW.text != string.Empty)) {
                   
					library.data.JsonSerialiser ser = new library.data.JsonSerialiser ();
					playerRequestCallback (ser.deserialise (lastWWW.text));
				}
			}

			// Drains the queue one message per coroutine, so messages go out in the order they
			// were queued.
			if (messageQueue.Count > 0) {
				surrogate.StartCoroutine (sendAjaxCall ());
			}
 
		}

		public void setCallback (PurchaseCompleteCallbackFctn completeCallback)
		{
			if (completeCallback != null) {
				purchaseCompleteCallback = completeCallback;
			}
		}

		/// <summary>
		/// Runs the pay dialog in the hosting page through Application.ExternalCall, with a
		/// quantity of one and requestId as the request id. The page's parseFacebookPurchase
		/// function receives the response as a JSON string. An empty build version is sent as "1".
		/// </summary>
		public void Purchase (string sku, string requestId)
		{
			string locale = library.render.TextUtils.getLocale ();
	
			string version = library.data.SystemParameters.getBuildInfo ("version");
		
			if (string.IsNullOrEmpty (version))
				version = "1";
			int quantity = 1;
			string orderInfo = requestId;
			Debug.Log ("Facebook JS - PAY!");
			// The product value is a JavaScript expression rather than a literal: the page
			// evaluates Config.hostUrl and joins it to a quoted path carrying the escaped sku,
			// locale and version.
			string productUrl = "Config.hostUrl + 'opengraph?pid=" + escapeJsString (sku) + "&lang=" + locale + "&ver=" + version + "'";
			string js = 
                "FB.ui({method: 'pay',action: 'purchaseitem',product: " 
					+ productUrl 
					+ ",quantity: " + quantity + ",request_id: '" + escapeJsString (orderInfo) 
					+ "'}, function(response) { parseFacebookPurchase(JSON.stringify(response)); })";
           
			Application.ExternalCall (js);
		}

		/// <summary>
		/// Escapes backslashes first and then single quotes, so the value can sit inside a
		/// single-quoted JavaScript string; for example it's becomes it\'s. Null is returned as is.
		/// </summary>
		private static string escapeJsString (string value)
		{
			if (value == null) {
				return value;
			}
			return value.Replace ("\\", "\\\\").Replace ("'", "\\'");
		}
	}
}
