/*
 * Tests the social layer: the login session, the Graph calls it forwards, how friends load and
 * what rules they follow, how requests are built from open-graph data, how requests are sent and
 * received, and how request payloads are encoded. The singletons FacebookConnect, FriendManager,
 * GraphObjectFactory, RequestManager and TrackingStore, and the GameHandler load time, all keep
 * state between calls. For that reason the tests log in through loggedIn or reload the entries
 * through loadOpenGraph before they act. Callbacks are only seen after Frames(1), so each
 * asynchronous call is followed by a frame before its result is checked. SDK traffic is checked in
 * the text that Capture collects rather than in return values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using library.data;
using library.game;
using library.render;
using library.social;
using UnityEngine;
using Xunit;
using static Tests.Host;

namespace Tests {
	public class SocialTests {
		/// <summary>
		/// Logs in the shared instance and lets one frame pass, so the login callback has already
		/// run when the caller gets the instance back.
		/// </summary>
		private static FacebookConnect loggedIn() {
			FacebookConnect facebook = FacebookConnect.getInstance();
			facebook.LogIn();
			Frames(1);
			return facebook;
		}

		/// <summary>
		/// Fields come as alternating key/value pairs. The type, subtype and segments keys are
		/// written after those pairs, so a field list cannot override them.
		/// </summary>
		private static Dictionary<string, object> request(string subtype, params object[] fields) {
			Dictionary<string, object> graphObject = Map(fields);
			graphObject["type"] = "request";
			graphObject["subtype"] = subtype;
			graphObject["segments"] = "1";
			return graphObject;
		}

		/// <summary>
		/// Fills the shared factory and returns it. RequestManager.sendRequestItem later looks up
		/// the same keys, which is why the request tests call this first.
		/// </summary>
		private static GraphObjectFactory loadOpenGraph() {
			GraphObjectFactory graph = GraphObjectFactory.getInstance();
			// Each subtype appears once (gift, request, invite, response), along with an unknown
			// subtype (wave), an entry with no description (partial), one with no type (untyped),
			// one with A/B title variants (split) and one with no segments. Ids and quantities mix
			// long and string values; the factory turns both into ints, so 12L becomes 12 and "3"
			// becomes 3.
			graph.load(Map(
				"gift_coins", request("gift", "title", "Coins", "description", "Have some coins", "game_object_id", 12L, "quantity", "3"),
				"ask_lives", request("request", "title_en", "Ask", "title_B", "Ask B", "description_B", "b", "description_en_B", "B lives", "game_object_id", "4", "quantity", 1L),
				"invite", request("invite", "title", "Join", "description", "Play", "game_object_id", 0L, "quantity", 0L),
				"reply", request("response", "title", "Thanks", "description", "Back", "game_object_id", 1L, "quantity", 1L),
				"wave", request("wave", "title", "Hi", "description", "Hello", "game_object_id", 1L, "quantity", 1L),
				"partial", request("gift", "title", "Coins", "game_object_id", 1L, "quantity", 1L),
				"untyped", Map("title", "Coins", "description", "Some", "subtype", "gift", "game_object_id", 1L, "quantity", 1L),
				"split", request("gift", "title_A", "Split A", "title_B", "Split B", "description", "Half", "game_object_id", 5L, "quantity", 1L),
				"unsegmented", Map("type", "request", "title", "Coins", "description", "Some", "subtype", "gift", "game_object_id", 2L, "quantity", 1L)));
			return graph;
		}

		[Fact]
		public void FacebookSessionLogsInAndOut() {
			// Logs out first so the test starts from a logged-out session whatever ran before.
			FacebookConnect facebook = FacebookConnect.getInstance();
			facebook.LogOut();
			facebook.configAjax("sid", "uid7", "http://127.0.0.1/ajax?q=");
			// Clears FB.IsInitialized through reflection so that init runs its setup again instead
			// of treating the SDK as ready.
			typeof(FB).GetProperty("IsInitialized").SetValue(null, false);
			int logins = 0;
			// init does not call back while logged out. The user id falls back to the uid given to
			// configAjax, and reading the access token throws.
			facebook.init(() => logins++);
			Frames(1);
			Assert.Equal(0, logins);
			Assert.Equal("uid7", facebook.getUserId());
			Assert.Throws<NullReferenceException>(() => facebook.getAccessToken());

			facebook.LogIn();
			// LogIn pauses the game (timeScale 0) until the login completes one frame later, then
			// sets timeScale back to 1.
			Assert.Equal(0f, Time.timeScale);
			Frames(1);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(1, logins);
			Assert.True(facebook.isLoggedIn());
			Assert.Equal(AccessToken.CurrentAccessToken.UserId, facebook.getUserId());
			Assert.Equal(AccessToken.CurrentAccessToken.TokenString, facebook.getAccessToken());
			// A second LogIn while already logged in does not fire the login callback again.
			facebook.LogIn();
			Frames(1);
			Assert.Equal(1, logins);

			// Re-initialising while logged in fires the callback right away, so the count rises to
			// 2.
			typeof(FB).GetProperty("IsInitialized").SetValue(null, false);
			facebook.init(() => logins++);
			Frames(1);
			Assert.Equal(2, logins);

			// After logout getUserId returns the uid configured through configAjax again.
			facebook.LogOut();
			Assert.False(facebook.isLoggedIn());
			Assert.Equal("uid7", facebook.getUserId());
		}

		[Fact]
		public void FacebookCallsReachTheGraph() {
			FacebookConnect facebook = loggedIn();
			IDictionary<string, object> answer = null;
			// Recipient ids come back in the answer's "to" field joined by commas, here "11,12".
			facebook.appRequest("Take this", null, new[] { "11", "12" }, "ZGF0YQ==", "Gift", OGActionType.SEND, a => answer = a);
			Frames(1);
			Assert.Equal("11,12", answer["to"]);

			Dictionary<string, object> received = null;
			facebook.getAppRequest(r => received = r);
			Frames(1);
			// The fetched requests are keyed data0, data1, … in sequence.
			Assert.Equal(Enumerable.Range(0, received.Count).Select(i => "data" + i), received.Keys);
			// One request is stored per recipient, each holding the same message.
			List<Dictionary<string, object>> mine = received.Values.Cast<Dictionary<string, object>>().Where(r => (string)r["message"] == "Take this").ToList();
			Assert.Equal(new[] { "11", "12" }, mine.Select(r => ((Dictionary<string, object>)r["to"])["id"]));
			// One request is deleted and the list is fetched again with a null callback.
			// Afterwards received holds only one of the two requests.
			facebook.deleteFacebookRequest((string)mine[0]["id"]);
			Frames(1);
			facebook.getAppRequest(null);
			Frames(1);
			Assert.Single(received.Values.Cast<Dictionary<string, object>>(), r => (string)r["message"] == "Take this");

			// Grants the permissions that postFeed and the other calls check; the output shows
			// that check as "HasPermission: True".
			facebook.setFacebookPermissions(1, 1, 1);
			string output = Capture(() => {
				facebook.postFeed("I won", "Victory");
				facebook.facebookAPICall("/me/scores", new Dictionary<string, string> { { "score", "10" } });
				facebook.appInviteMobile("https://apps.example/game");
				facebook.Purchase("sword", "req'1");
				Frames(1);
			});
			Assert.Contains("HasPermission: True", output);
			Assert.Contains("FB.ShareLink http://apps.facebook.com/evilisland/ Victory: FEEDPOST: I won", output);
			Assert.Contains("FB.API POST /v2.3/me/scores {\"score\":\"10\"}", output);
			Assert.Contains("FB.Mobile.AppInvite https://apps.example/game", output);
			// The purchase script puts in the current locale and escapes the quote in the request
			// id with a backslash, so 'req'1' becomes 'req\'1'.
			Assert.Contains("ExternalCall: FB.ui({method: 'pay',action: 'purchaseitem',product: Config.hostUrl + 'opengraph?pid=sword&lang=" + TextUtils.getLocale() + "&ver=1',quantity: 1,request_id: 'req\\'1'}, function(response) { parseFacebookPurchase(JSON.stringify(response)); })", output);

			// Once logged out, facebookAPICall produces no FB.API line.
			facebook.LogOut();
			Assert.DoesNotContain("FB.API", Capture(() => facebook.facebookAPICall("/me/feed")));
		}

		[Fact]
		public void FriendManagerLoadsFriendsFromServerData() {
			FriendManager friends = FriendManager.getInstance();
			// Two data shapes are accepted: a nested "message" holding fbuid plus a "tracking"
			// map, or a flat name and id.
			friends.loadFriends(Map("friend", Map(
				"a", Map("message", Map("name", "Ann Marie Lee", "url", "u", "uid", "7", "fbuid", 101L), "tracking", Map("level", "5")),
				"b", Map("name", "Bob", "id", "102"))));
			// Loading an empty friend list does not remove the two friends loaded before.
			friends.loadFriends(Map("friend", new List<object>()));
			friends.loadInvitableFriends(Map("c", Map("name", "Cy", "id", "103")));

			Assert.Equal(2, friends.getFriends().Count);
			Friend ann = friends.getFriendByFBId("101");
			// The forename is the first word and the surname is the rest. The short name is the
			// forename plus the surname's initial, so "Ann Marie Lee" becomes "Ann M".
			Assert.Equal(new[] { "Ann", "Marie Lee", "Ann M", "7" }, new[] { ann.getForeName(), ann.getSurName(), ann.shortName(), ann.zenrilioId() });
			// The picture URL is built from the Facebook id, here 101.
			Assert.Equal("http://graph.facebook.com/101/picture", ann.graphicUrl());
			// The tracking value "5", stored as a string, is read back as the int 5.
			Assert.Equal(5, ann.getTrackingValue("level"));
			Assert.Equal(Friend.TYPE_FRIEND, ann.getType());
			// A one-word name such as "Bob" gives that word alone as the short name.
			Assert.Equal("Bob", friends.getFriendByFBId("102").shortName());
			Friend cy = friends.getInvitableFriends().Single();
			Assert.Equal("Cy", cy.fullName());
			Assert.Equal(Friend.TYPE_NONPLAYER, cy.getType());
			// Lookup by Facebook id also searches invitable friends and returns the same instance.
			Assert.Same(cy, friends.getFriendByFBId("103"));
			Assert.Null(friends.getFriendByFBId(null));
		}

		[Fact]
		public void FriendRulesFollowLoadOrderTrackingAndCooldowns() {
			// Sets the global tracking level to 4. The player friend below reads from this store,
			// not from its own data.
			TrackingStore.load(Map("level", 4));
			Friend ann = new Friend();
			// Top-level name and uid win over the ones inside "message". The Facebook id and
			// currency come from userData.
			ann.load(Map("message", Map("name", "Message", "url", "m", "uid", "1", "userData", Map("fb_id", "301", "currency", "EUR", "usd_exchange", "4")),
				"name", "Ann Top", "uid", "2", "tracking", Map("level", 5)));
			Assert.Equal(new[] { "Ann Top", "2", "301", "EUR" }, new[] { ann.fullName(), ann.zenrilioId(), ann.facebookId(), ann.getCurrency() });
			// A usd_exchange of "4" gives a USD rate of 0.25. The credits rate is a tenth of the
			// USD rate, which gives 0.025.
			Assert.Equal(0.25f, ann.getUSDExchangeRate());
			Assert.Equal(0.025f, ann.getCreditsExchangeRate());
			// Each row holds the userData, the expected currency and the expected USD rate. A
			// missing currency means USD with rate 1, and usd_exchange given as the string "0.5"
			// or the double 0.5 both give 2.
			foreach (object[] rate in new[] { new object[] { Map("currency", "EUR", "currency_exchange", 40L), "EUR", 0.25f },
					new object[] { Map("currency", "EUR"), "EUR", 1f }, new object[] { Map(), "USD", 1f },
					new object[] { Map("currency", "GBP", "usd_exchange", "0.5"), "GBP", 2f }, new object[] { Map("currency", "GBP", "usd_exchange", 0.5), "GBP", 2f } }) {
				Friend payer = new Friend();
				payer.load(Map("userData", rate[0]));
				Assert.Equal(rate[1], payer.getCurrency());
				// server data keeps dot decimals whatever the system's culture
				InCulture("de-DE", () => Assert.Equal(rate[2], payer.getUSDExchangeRate()));
				// The credits rate is 0.1 times the USD rate in every row.
				Assert.Equal((float)rate[2] * 0.1f, payer.getCreditsExchangeRate());
			}
			// For a non-player friend, changeTrackingValue sets that friend's own value. An
			// unknown key reads as 0.
			ann.changeTrackingValue("level", 2);
			Assert.Equal(2, ann.getTrackingValue("level"));
			Assert.Equal(0, ann.getTrackingValue("none"));
			// tieBreaker places the friend type in the high bits (type << 16) and a value from 0
			// to 254 below them.
			Assert.InRange(ann.tieBreaker(), Friend.TYPE_FRIEND << 16, (Friend.TYPE_FRIEND << 16) + 254);

			Friend stranger = new Friend();
			// Loading with both flags false takes the name from userData ("User Name") over the
			// top-level one and gives a non-player type.
			stranger.load(Map("name", "Top", "url", "file://" + Resource("art/hero.png"), "userData", Map("name", "User Name", "gender", "f")), false, false);
			Assert.Equal(new[] { "User Name", "f", "USD", "file://" + Resource("art/hero.png") }, new[] { stranger.fullName(), stranger.getGender(), stranger.getCurrency(), stranger.graphicUrl() });
			Assert.Equal(Friend.TYPE_NONPLAYER, stranger.getType());
			// A friend with no data defaults to USD at rate 1.
			Assert.Equal("USD", new Friend().getCurrency());
			Assert.Equal(1f, new Friend().getUSDExchangeRate());

			Friend me = new Friend();
			// Loading with true makes a player. Its tracking values come from TrackingStore (4,
			// not the 9 in its data), and changes are written back to the store.
			me.load(Map("name", "Me", "id", "300", "tracking", Map("level", 9)), true);
			Assert.Equal(Friend.TYPE_PLAYER, me.getType());
			Assert.Equal(4, me.getTrackingValue("level"));
			me.changeTrackingValue("level", 6);
			Assert.Equal(6, TrackingStore.getCounter("level"));

			// Fixes wall time at 1700000000. Gifting is allowed and then marked; canGift(0) stays
			// true right after the mark.
			GameHandler.setLoadTime(1700000000, false);
			Assert.True(ann.canGift());
			Assert.False(ann.hasGifted());
			ann.markGifted();
			Assert.True(ann.hasGifted());
			Assert.True(ann.canGift(0));
			// A friend of type friend cannot be invited, but a non-player can.
			Assert.False(ann.canInvite());
			Assert.True(stranger.canInvite());
			stranger.markInvited();
			Assert.True(stranger.hasInvited());
			// markInvited stores the current wall time under the tracking key last_invite.
			Assert.Equal((int)GameHandler.getWallTime(false), TrackingStore.getCounter("last_invite"));
			// 100 seconds later, gifting and inviting are both blocked. At 86400 seconds after the
			// start they are allowed again.
			GameHandler.setLoadTime(1700000100, false);
			Assert.False(ann.canGift());
			Assert.False(stranger.canInvite());
			GameHandler.setLoadTime(1700086400, false);
			Assert.True(ann.canGift());
			Assert.True(stranger.canInvite());

			GameObject holder = new GameObject();
			// The first call returns null while the picture loads; RunUntil polls until it
			// arrives.
			Assert.Null(stranger.getProfilePicture(holder.transform));
			RunUntil(() => stranger.getProfilePicture(holder.transform) != null);
			// The picture object is created as a child named after fullName plus " Image".
			Assert.Equal("User Name Image", holder.transform.GetChild(0).gameObject.name);
			RunUntil(() => stranger.getProfileSprite() != null);
			Assert.Equal(24, stranger.getProfileSprite().texture.width);
			GameObject panel = new GameObject();
			UnityEngine.UI.Image image = panel.AddComponent<UnityEngine.UI.Image>();
			Friend pictured = new Friend();
			pictured.load(Map("url", "file://" + Resource("art/hero.png")));
			// Repeated calls while loading add no extra children (childCount stays 1). The loaded
			// sprite is set on the panel's Image component.
			Assert.Null(pictured.getProfilePictureUI(panel.transform));
			Assert.Null(pictured.getProfilePictureUI(panel.transform));
			RunUntil(() => pictured.getProfilePictureUI(panel.transform) != null);
			Assert.Equal(1, panel.transform.childCount);
			Assert.Same(pictured.getProfilePictureUI(panel.transform), image.sprite);
			// With no network a new friend returns no picture. Reachability is restored afterwards
			// so later tests are not affected.
			Application.internetReachability = NetworkReachability.NotReachable;
			Assert.Null(new Friend().getProfilePicture(holder.transform));
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}

		[Fact]
		public void GraphObjectFactoryBuildsRequestsFromOpenGraphData() {
			GraphObjectFactory graph = loadOpenGraph();
			RequestItem gift = graph.getRequest("gift_coins");
			// gift_coins has no variant keys, so its test group is an empty string.
			Assert.Equal(new object[] { RequestItem.TYPE_GIFT, 12, 3, "Coins", "Have some coins", "gift_coins", string.Empty },
				new object[] { gift.getType(), gift.getObjectId(), gift.getObjectQuantity(), gift.getWindowTitle(), gift.getMessage(), gift.getOpenGraphKey(), gift.getTestGroup() });
			// "title_B" is chosen over "title_en" and "description_en_B" over "description_B",
			// which gives the title "Ask B", the message "B lives" and test group "B".
			RequestItem ask = graph.getRequest("ask_lives");
			Assert.Equal(new object[] { RequestItem.TYPE_REQUEST, 4, 1, "Ask B", "B lives", "B" },
				new object[] { ask.getType(), ask.getObjectId(), ask.getObjectQuantity(), ask.getWindowTitle(), ask.getMessage(), ask.getTestGroup() });
			Assert.Equal(RequestItem.TYPE_INVITE, graph.getRequest("invite").getType());
			Assert.Equal(RequestItem.TYPE_RESPONSE, graph.getRequest("reply").getType());
			// An unknown subtype (wave) or a missing description (partial) makes getRequest return
			// null. A missing key or a missing type also logs a message.
			Assert.Null(graph.getRequest("wave"));
			Assert.Null(graph.getRequest("partial"));
			Assert.Contains("object missing is null", Capture(() => Assert.Null(graph.getRequest("missing"))));
			Assert.Contains("untyped type field is null", Capture(() => Assert.Null(graph.getRequest("untyped"))));
			// An entry without segments still builds a request.
			Assert.Equal(2, graph.getRequest("unsegmented").getObjectId());
			HashSet<string> groups = new HashSet<string>();
			// The variant is picked per call. Over 50 calls both title variants turn up, and no
			// other title does.
			for (int i = 0; i < 50; i++) {
				groups.Add(graph.getRequest("split").getWindowTitle());
			}
			Assert.Equal(new HashSet<string> { "Split A", "Split B" }, groups);

			loggedIn();
			// publish chooses the action's property from the object id: campaign_1 gives level,
			// castle gives zone and ball_red gives ball. The object's URL is URL-encoded into the
			// query. The id dragon matches none and is only logged.
			string output = Capture(() => {
				graph.publish("campaign_1", "complete");
				graph.publish("castle", "visit");
				graph.publish("ball_red", "throw");
				graph.publish("dragon", "slay");
				graph.publishScore(new Dictionary<string, string> { { "score", "5" } });
			});
			string host = "http%3A%2F%2Fminigame-dev.example%2Fevilisland%2Fopengraph%3Fid%3D";
			Assert.Contains("FB.API POST /v2.3/me/evilisland:complete?level=" + host + "campaign_1", output);
			Assert.Contains("FB.API POST /v2.3/me/evilisland:visit?zone=" + host + "castle", output);
			Assert.Contains("FB.API POST /v2.3/me/evilisland:throw?ball=" + host + "ball_red", output);
			Assert.Contains("Couldnt find object type", output);
			// publishScore posts to /me/scores/ with a trailing slash, unlike facebookAPICall.
			Assert.Contains("FB.API POST /v2.3/me/scores/ {\"score\":\"5\"}", output);
		}

		[Fact]
		public void RequestManagerSendsRequestsAndMarksFriends() {
			loggedIn();
			loadOpenGraph();
			// Tracking is loaded with null and the load time is fixed before any friend is marked.
			TrackingStore.load(null);
			GameHandler.setLoadTime(1000000, false);
			FriendManager.getInstance().loadFriends(Map("friend", Map("a", Map("name", "Ann", "id", "201"), "b", Map("name", "Bob", "id", "202"))));
			List<Friend> friends = FriendManager.getInstance().getFriends();
			Friend ann = friends[0];
			Friend bob = friends[1];
			RequestManager requests = RequestManager.getInstance();

			// sendRequestItem returns true at once, but friends are marked only after the frame in
			// which the dialog answers.
			Assert.True(requests.sendRequestItem("gift_coins", friends));
			Assert.False(ann.hasGifted() || bob.hasGifted());
			Frames(1);
			Assert.True(requests.requestSent());
			Assert.True(ann.hasGifted() && bob.hasGifted());
			// An unknown subtype or a missing key makes sendRequestItem return false.
			Assert.False(requests.sendRequestItem("wave", friends));
			Assert.False(requests.sendRequestItem("missing", friends));
			// A request built with createRequest marks only the friends it was sent to.
			requests.sendUserRequest(requests.createRequest("Help", RequestItem.TYPE_REQUEST, 3, 1), new List<Friend> { ann });
			Frames(1);
			Assert.True(ann.hasRequested());
			Assert.False(bob.hasRequested());

			FriendManager.getInstance().loadInvitableFriends(Map("c", Map("name", "Cy", "id", "203")));
			Friend cy = FriendManager.getInstance().getInvitableFriends().Single();
			Assert.True(cy.canInvite());
			requests.sendUserInvite("Join", "Play with me", FriendManager.getInstance().getInvitableFriends());
			Frames(1);
			Assert.True(cy.hasInvited());
			// This friend is loaded directly, not through FriendManager. After sending,
			// requestSent is false and the friend is not marked.
			Friend unknown = new Friend();
			unknown.load(Map("name", "Dee", "id", "204"));
			requests.sendUserRequest(requests.createRequest("Help", RequestItem.TYPE_REQUEST, 3, 1), new List<Friend> { unknown });
			Frames(1);
			Assert.False(requests.requestSent());
			Assert.False(unknown.hasRequested());
			requests.sendBasicRequest(new List<Friend> { bob });
			Frames(1);

			List<RequestItem> received = null;
			// Fetched requests come back through the gift list callback after one frame.
			requests.setGiftListCallback(items => received = items);
			requests.requestRequests();
			Frames(1);
			// Each received item is matched to its friend by the fb-id suffix of its id. The gift
			// keeps id 12, quantity 3, its open-graph key and its message.
			RequestItem coins = received.Single(item => item.getId().EndsWith("_201") && item.getType() == RequestItem.TYPE_GIFT);
			Assert.Equal(new object[] { 12, 3, "gift_coins", "Have some coins" }, new object[] { coins.getObjectId(), coins.getObjectQuantity(), coins.getOpenGraphKey(), coins.getMessage() });
			Assert.Contains(received, item => item.getId().EndsWith("_203") && item.getMessage() == "Play with me");
			Assert.Contains(received, item => item.getId().EndsWith("_202") && item.getMessage() == "Basic Basic");
			// deleteRequests empties the local list at once. The fetch after the next frame hands
			// the callback an empty list.
			requests.deleteRequests(received);
			Assert.Empty(requests.getRecievedRequests());
			Frames(1);
			requests.requestRequests();
			Frames(1);
			Assert.Empty(received);

			// Fake requests deliver 10 identical gifts through the same callback. deleteRequest
			// then shrinks that same list from 10 to 9.
			requests.fakeRequests();
			requests.HandleFakeRequest();
			Assert.Equal(10, received.Count);
			Assert.All(received, item => Assert.Equal(new object[] { RequestItem.TYPE_GIFT, 12, 2, "Fakey Fakington", "Here is a test request!" },
				new object[] { item.getType(), item.getObjectId(), item.getObjectQuantity(), item.getSenderName(), item.getMessage() }));
			requests.deleteRequest(received[0]);
			Assert.Equal(9, received.Count);
		}

		[Fact]
		public void RequestItemDataRoundTripsThroughBase64() {
			// Builds a gift with a test group and an open-graph key, then encodes it.
			RequestItem sent = new RequestManager().createRequest("Have a gift", RequestItem.TYPE_GIFT, 12, 3);
			sent.setTestGroup("B");
			sent.setOpenGraphKey("gift_coins");
			// Only the first 13 decoded bytes are compared, against a fixed sequence.
			Assert.Equal(new byte[] { 0xFF, 0xEE, 1, 1, 1, 0, 0, 0, 12, 0, 0, 0, 3 }, Convert.FromBase64String(sent.getEncodedData()).Take(13));
			RequestItem received = new RequestItem();
			// The data is parsed with '+' replaced by spaces and still decodes to the same fields
			// and the same re-encoded string. The message is empty because none is given.
			received.parseRequestResponse(Map("id", "5_7", "to", Map("id", "9", "name", "Me"), "from", Map("id", "7", "name", "Ann"), "data", sent.getEncodedData().Replace('+', ' ')));
			Assert.Equal(new object[] { "gift", 12, 3, "B", "gift_coins", "5_7", "7", "Ann", string.Empty },
				new object[] { received.getTypeName(), received.getObjectId(), received.getObjectQuantity(), received.getTestGroup(), received.getOpenGraphKey(), received.getId(), received.getSenderFbId(), received.getSenderName(), received.getMessage() });
			Assert.Equal(sent.getEncodedData(), received.getEncodedData());

			RequestItem older = new RequestItem();
			// The flat format turns numeric ids into strings. Its shorter payload carries no test
			// group and no key, so both stay null.
			older.parseResponse(Map("request_id", 9L, "from_fbid", 7L, "from_uid", "u7", "from_name", "Ann", "from_photo_url", "p", "type", "2", "message", "m",
				"data", Convert.ToBase64String(new byte[] { 0, 1, 2, 0, 0, 0, 5, 0, 0, 0, 1 })));
			Assert.Equal(new object[] { "9", "7", "u7", "p", "request", 5, 1, null, null },
				new object[] { older.getId(), older.getSenderFbId(), older.getSenderId(), older.getSenderPhotoUrl(), older.getTypeName(), older.getObjectId(), older.getObjectQuantity(), older.getTestGroup(), older.getOpenGraphKey() });
			RequestItem cut = new RequestItem();
			// A payload too short for the fields leaves type, object id and quantity at 0.
			cut.parseResponse(Map("request_id", 1L, "from_fbid", 7L, "from_uid", "u7", "from_name", "Ann", "from_photo_url", "p", "type", "2", "message", "m", "data", "AAEC"));
			Assert.Equal(new[] { 0, 0, 0 }, new[] { cut.getType(), cut.getObjectId(), cut.getObjectQuantity() });

			RequestItem bare = new RequestItem();
			// With no data, the encoded data is null and the type name is "invite". A type of 9
			// gives "unknown".
			bare.parseRequestResponse(Map("id", "3"));
			Assert.Null(bare.getEncodedData());
			Assert.Equal("invite", bare.getTypeName());
			bare.parseRequestResponse(Map());
			bare.setType(9);
			Assert.Equal("unknown", bare.getTypeName());

			// Without an open-graph id this gift gives ASKFOR. Once an id is set, gift and
			// response give SEND and request gives ASKFOR.
			Assert.Equal(OGActionType.ASKFOR, sent.getAction());
			sent.setOpenGraphId("og1");
			Assert.Equal(OGActionType.SEND, sent.getAction());
			sent.setType(RequestItem.TYPE_RESPONSE);
			Assert.Equal(OGActionType.SEND, sent.getAction());
			sent.setType(RequestItem.TYPE_REQUEST);
			Assert.Equal(OGActionType.ASKFOR, sent.getAction());
		}
	}
}
