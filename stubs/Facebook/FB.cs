// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in and social service for one
// local user, kept in memory. Requests the user sends are kept and listed back (the recipients' names
// are unknown here); other Graph calls are written out. Every callback arrives on a later frame of
// the player loop, as the SDK's do, and a dialog hides the game until it answers.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using UnityEngine;

namespace Facebook.Unity {
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod {
		GET,
		POST,
		DELETE
	}

	public enum OGActionType {
		SEND,
		ASKFOR,
		TURN
	}

	public interface IResult {
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult {
	}

	public interface ILoginResult : IResult {
	}

	public interface IAppRequestResult : IResult {
	}

	public interface IShareResult : IResult {
	}

	public interface IAppInviteResult : IResult {
	}

	internal class Result : IGraphResult, ILoginResult, IAppRequestResult, IShareResult, IAppInviteResult {
		internal Result(Dictionary<string, object> answer) {
			ResultDictionary = answer;
			RawResult = Json.Serialize(answer);
			Cancelled = answer.ContainsKey("cancelled");
		}

		public string Error {
			get { return null; }
		}

		public bool Cancelled { get; }
		public string RawResult { get; }
		public IDictionary<string, object> ResultDictionary { get; }
	}

	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; internal set; }
		public string TokenString { get; internal set; }
	}

	public static class FB {
		private static HideUnityDelegate hideUnity;
		private static readonly List<object> requests = new List<object>();
		private static int lastId;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn {
			get { return AccessToken.CurrentAccessToken != null; }
		}

		/// <summary>
		/// The local user: this machine's user, with an id drawn from the device's id.
		/// </summary>
		private static string userId {
			get { return (BitConverter.ToUInt64(SHA1.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier))) % 1000000000000000ul).ToString(); }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null) {
			hideUnity = onHideUnity;
			PlayerLoop.later(() => {
				IsInitialized = true;
				onInitComplete?.Invoke();
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
			AccessToken token = new AccessToken { UserId = userId, TokenString = Guid.NewGuid().ToString("N") };
			Dictionary<string, object> answer = new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", new List<string>(permissions) } };
			dialog(callback, answer, () => AccessToken.CurrentAccessToken = token);
		}

		public static void LogOut() {
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// Keeps one request for each recipient and answers the request's id and the recipients;
		/// with no recipients the dialog is cancelled.
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback) {
			List<string> recipients = new List<string>(to ?? new string[0]);
			if (recipients.Count == 0) {
				dialog(callback, new Dictionary<string, object> { { "cancelled", true } });
				return;
			}
			string requestId = (++lastId).ToString();
			Dictionary<string, object> from = new Dictionary<string, object> { { "id", userId }, { "name", Environment.UserName } };
			dialog(callback, new Dictionary<string, object> { { "request", requestId }, { "to", string.Join(",", recipients) } }, () => {
				foreach (string recipient in recipients) {
					requests.Add(new Dictionary<string, object> { { "id", requestId + "_" + recipient }, { "from", from }, { "to", new Dictionary<string, object> { { "id", recipient }, { "name", null } } }, { "message", message }, { "data", data } });
				}
			});
		}

		/// <summary>
		/// me/apprequests lists the requests kept, /{id}?method=delete removes one; any other call is
		/// written out and answered with an empty result.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null) {
			string path = query.TrimStart('/');
			Dictionary<string, object> answer = new Dictionary<string, object>();
			if (path == "me/apprequests") {
				answer["data"] = new List<object>(requests);
			} else if (path.EndsWith("?method=delete")) {
				string id = path.Substring(0, path.IndexOf('?'));
				answer["success"] = requests.RemoveAll(request => (string)((Dictionary<string, object>)request)["id"] == id) > 0;
			} else {
				Debug.Log("FB.API " + method + " " + query + (formData == null ? string.Empty : " " + Json.Serialize(formData)));
			}
			PlayerLoop.later(() => callback?.Invoke(new Result(answer)));
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null) {
			Debug.Log("FB.ShareLink " + contentURL + " " + contentTitle + ": " + contentDescription);
			dialog(callback, new Dictionary<string, object> { { "postId", userId + "_" + (++lastId) } });
		}

		public static class Mobile {
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null) {
				Debug.Log("FB.Mobile.AppInvite " + appLinkUrl);
				dialog(callback, new Dictionary<string, object> { { "didComplete", true } });
			}
		}

		private static void dialog<T>(FacebookDelegate<T> callback, Dictionary<string, object> answer, Action done = null) where T : IResult {
			hideUnity?.Invoke(false);
			PlayerLoop.later(() => {
				done?.Invoke();
				hideUnity?.Invoke(true);
				callback?.Invoke((T)(object)new Result(answer));
			});
		}
	}
}
